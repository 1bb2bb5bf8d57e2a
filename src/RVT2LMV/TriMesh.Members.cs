using System;

namespace RVT2LMV
{
    public partial class TriMesh
    {
        private void AddMeshInformation(TriMeshNode node)
        {
            throw new NotImplementedException();
        }
    }
}

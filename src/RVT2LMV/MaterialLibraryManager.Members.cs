using System;

namespace RVT2LMV
{
    public partial class MaterialLibraryManager
    {
        public void Finish()
        {
            throw new NotImplementedException();
        }
    }
}

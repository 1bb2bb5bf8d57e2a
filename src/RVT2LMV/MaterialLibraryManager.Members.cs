using System;

namespace RVT2LMV
{
    public partial class MaterialLibraryManager
    {
        /// <summary>
        /// The library belongs to its manager, so only the manager is freed; a second call finds
        /// both pointers null.
        /// </summary>
        public unsafe void Finish()
        {
            m_assetLib = null;
            if (null != m_libMgr)
            {
                Module1.delete(m_libMgr);
                m_libMgr = null;
            }
        }
    }
}

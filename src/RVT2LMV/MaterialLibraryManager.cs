/*
 * Holds unmanaged pointers to an asset library manager and an asset library, both null after
 * construction; Dispose calls Finish, and with no finalizer only an explicit Dispose reaches it.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit;

namespace RVT2LMV
{
    public partial class MaterialLibraryManager : IDisposable
    {
        unsafe private autodesk.platform.assets.IAssetLibraryManager* m_libMgr;
        unsafe private autodesk.platform.assets.IAssetLibrary* m_assetLib;

        unsafe public MaterialLibraryManager()
        {
            m_libMgr = null;
            m_assetLib = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Finish();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

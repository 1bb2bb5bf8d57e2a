/*
 * Maps Revit materials to material indices for export, either as simple colours or as appearance
 * assets, and exposes the index chosen last through currentIndex. Initialize must run first: it
 * registers a white default for lines and a grey default for 3D, records their indices, and sets
 * up a visibility-graphics overrides manager for the given view. AddMaterial then passes each node
 * to the simple-material path or picks its appearance asset, and falls back to the grey default
 * when the node has no material. Dispose releases the connected caches and the overrides manager.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Collections;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit;
using ExtractorToolkitInterop;

namespace RVT2LMV
{
    public partial class MaterialManager : IDisposable
    {
        VisibilityGraphicsOverridesManager m_vgOverridesManager;
        private IDictionary<int, int> m_vgKey2MatIndex;

        int m_indexForDefaultLineMaterial;
        int m_indexForDefault3DMaterial;

        unsafe autodesk.cloudplatform.package.Package* m_package;

        int m_currentIndex;
        System.Collections.Hashtable m_materialKeys;

        unsafe std.AssetCache* m_pConnectedAssetCache;

        private bool m_isUsingSimpleMaterials;
        private string m_rootDir;

        private unsafe void ReleaseResources()
        {
            releaseConnectedPropertyCache();

            if (null != m_pConnectedAssetCache)
            {
                // The field's address is pinned with fixed to obtain a pointer to it. The cache's
                // buffer is released before the cache object is deleted, and the field is set to
                // null so a second release skips this block.
                fixed (std.AssetCache** ppConnectedAssetCache = &m_pConnectedAssetCache)
                {
                    std.AssetCache** ppUnmanagedConnectedAssetCache = ppConnectedAssetCache; // Pinned pointer to unmanaged memory, can by safely used here
                    Module1.ReleaseBuffer(*ppUnmanagedConnectedAssetCache);
                    Module1.delete(*ppUnmanagedConnectedAssetCache, 16);
                    m_pConnectedAssetCache = null;
                }
            }

            if (m_vgOverridesManager is IDisposable)
                (m_vgOverridesManager as IDisposable).Dispose();

            m_vgOverridesManager = null;
        }

        public void Initialize(Document dbdoc, View view)
        {
            ExtractorToolkitInterop.Color white = new ExtractorToolkitInterop.Color(1.0f, 1.0f,1.0f,1.0f);
            // Each default index is copied from m_currentIndex right after its AddSimpleMaterial
            // call, so that call must leave the new material's index there.
            AddSimpleMaterial(ElementId.InvalidElementId, white);
            m_indexForDefaultLineMaterial = m_currentIndex;
            ExtractorToolkitInterop.Color grey = new ExtractorToolkitInterop.Color(0.4f, 0.4f, 0.4f, 1.0f);
            // Grey is registered under the id one above the invalid id, so it does not share
            // white's id.
            AddSimpleMaterial(new ElementId(ElementId.InvalidElementId.IntegerValue + 1), grey);
            m_indexForDefault3DMaterial = m_currentIndex;

            VisibilityGraphicsOverridesManager manager = new VisibilityGraphicsOverridesManager(dbdoc,view);
            m_vgOverridesManager = manager;
            // Setup runs before the key dictionary is created, and each call to Initialize starts
            // m_vgKey2MatIndex empty.
            manager.Setup();
            m_vgKey2MatIndex = new Dictionary<int, int>();
        }

        public void AddMaterial(Document doc, ElementId curElemId, MaterialNode node)
        {
            if (m_isUsingSimpleMaterials)
            {
                AddSimpleMaterial(doc, curElemId, node.MaterialId, node);
            }
            else
            {
                if (node.MaterialId != ElementId.InvalidElementId)
                {
                    Asset appearance;

                    // An overridden appearance takes precedence over the material's own
                    // appearance.
                    if (node.HasOverriddenAppearance)
                        appearance = node.GetAppearanceOverride();
                    else
                        appearance = node.GetAppearance();

                    AddMaterial(node.MaterialId, appearance);
                }
                else
                {
                    // Nodes without a material add nothing and reuse the grey 3D default, which is
                    // still 0 if Initialize has not run.
                    m_currentIndex = m_indexForDefault3DMaterial;
                }
            }
        }

        // This function can be used to fallback to simple materials if some of the problems found with the asset derived materials
        public void setIsUsingSimpleMaterials(bool flag)
        {
           
            // Takes effect from the next AddMaterial call; materials already added keep their
            // form.
            m_isUsingSimpleMaterials = flag;
        }

        public int currentIndex
        {
            get
            {
                return m_currentIndex;
            }
        }

        public int defaultIndexForLineWithoutMaterial
        {
            get
            {
                return m_indexForDefaultLineMaterial;
            }
        }

        public int defaultColorIndexFor3D
        {
            get
            {
                return m_indexForDefault3DMaterial;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(typeof(MaterialManager));
    }
}

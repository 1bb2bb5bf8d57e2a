using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using UTF8String = autodesk.cloudplatform.core.@string.UTF8String;

namespace RVT2LMV
{
    public partial class MaterialManager
    {
        // The asset library version that SysTextureMgr's versioned texture path names: the library
        // of its asset library registry key (ADSKAssetLibrary\2013).
        private const string MaterialLibraryVersion = "2013";

        // The number of materials written into the package; the next material takes this index.
        private int m_materialCount;

        /// <summary>
        /// Materials go into the package in the order they are added; a material's index is its
        /// position there.
        /// </summary>
        public unsafe MaterialManager(autodesk.cloudplatform.package.Package* package, string rootDir)
        {
            m_package = package;
            m_materialKeys = new System.Collections.Hashtable();

            // The cache is a list: its first word points at a 24-byte head node (next, previous,
            // entry) that links to itself while the list is empty, its second word is the count.
            m_pConnectedAssetCache = (std.AssetCache*)Module1.AllocateBlock(16);
            long* head = (long*)Module1.AllocateBlock(24);
            head[0] = head[1] = (long)head;
            head[2] = 0;
            ((long*)m_pConnectedAssetCache)[0] = (long)head;
            ((long*)m_pConnectedAssetCache)[1] = 0;
        }

        public void AddSimpleMaterial(ElementId key, ExtractorToolkitInterop.Color color)
        {
            if (ReuseMaterial(key.IntegerValue))
                return;

            WriteMaterial(key.IntegerValue.ToString(CultureInfo.InvariantCulture), "SimpleMaterial", color, null);
            m_materialKeys[key.IntegerValue] = m_currentIndex;
        }

        /// <summary>
        /// Without an override the material is keyed by its document and id. An element the view
        /// overrides, and a node without a material, get the material of their colour and
        /// transparency, keyed by both in m_vgKey2MatIndex.
        /// </summary>
        public void AddSimpleMaterial(Document doc, ElementId curElemId, ElementId materialId, MaterialNode node)
        {
            ColorSettings overrideSettings;
            bool isOverridden = m_vgOverridesManager.TryGetOverrideColor(doc, curElemId, out overrideSettings);
            // The node's transparency runs from 0 to 1, the view's from 0 to 100.
            byte transparency = (byte)Math.Round(node.Transparency * 100.0);

            if (!isOverridden && materialId != ElementId.InvalidElementId)
            {
                var key = Tuple.Create(doc, materialId.IntegerValue);
                if (ReuseMaterial(key))
                    return;

                Element material = doc.GetElement(materialId);
                string name = material != null ? material.Name : materialId.IntegerValue.ToString(CultureInfo.InvariantCulture);
                WriteMaterial(name, "SimpleMaterial", ToLmvColor(node.Color, transparency), null);
                m_materialKeys[key] = m_currentIndex;
                return;
            }

            var settings = new ColorSettings(node.Color, transparency);
            if (isOverridden)
                settings.Merge(overrideSettings);

            Color color = settings.GetColor();
            if (!Module1.IsColorValid(color))
            {
                m_currentIndex = m_indexForDefault3DMaterial;
                return;
            }

            // Red, green, blue and the transparency (0 to 100) are one byte each.
            int vgKey = color.Red << 24 | color.Green << 16 | color.Blue << 8 | settings.GetTransparency();
            int index;
            if (m_vgKey2MatIndex.TryGetValue(vgKey, out index))
            {
                m_currentIndex = index;
                return;
            }

            WriteMaterial(settings.ToString(), "SimpleMaterial", ToLmvColor(color, settings.GetTransparency()), null);
            m_vgKey2MatIndex[vgKey] = m_currentIndex;
        }

        /// <summary>
        /// The generic appearance: its diffuse colour and transparency, and the bitmap connected to
        /// the diffuse colour, which is copied into the package when it is found. The id alone may
        /// name another model's material, so the key holds the appearance's name too.
        /// </summary>
        public void AddMaterial(ElementId materialId, Asset asset)
        {
            var key = Tuple.Create(materialId.IntegerValue, asset?.Name);
            if (ReuseMaterial(key))
                return;

            if (asset == null)
            {
                m_currentIndex = m_indexForDefault3DMaterial;
                return;
            }

            try
            {
                string texture = null;
                AssetProperty diffuse = asset.FindByName("generic_diffuse");
                var transparency = asset.FindByName("generic_transparency") as AssetPropertyDouble;
                float opacity = transparency != null ? (float)(1.0 - transparency.Value) : 1.0f;
                var rgba = (diffuse as AssetPropertyDoubleArray4d)?.GetValueAsDoubles();
                var color = rgba != null
                    ? new ExtractorToolkitInterop.Color((float)rgba[0], (float)rgba[1], (float)rgba[2], opacity)
                    : new ExtractorToolkitInterop.Color(0.4f, 0.4f, 0.4f, opacity);

                for (int i = 0; diffuse != null && i < diffuse.NumberOfConnectedProperties; i++)
                {
                    AssetProperty connected = diffuse.GetConnectedProperty(i);
                    CacheConnectedProperty(connected);
                    if (texture == null)
                        texture = AddTexture(asset.Name, connected as Asset);
                }

                WriteMaterial(asset.Name, "Appearance", color, texture);
                m_materialKeys[key] = m_currentIndex;
            }
            finally
            {
                releaseConnectedPropertyCache();
            }
        }

        /// <summary>
        /// Disposes the cached properties and frees their nodes; the head stays for the next asset.
        /// </summary>
        private unsafe void releaseConnectedPropertyCache()
        {
            if (null == m_pConnectedAssetCache)
                return;

            long* head = *(long**)m_pConnectedAssetCache;
            for (long* node = (long*)head[0]; node != head; )
            {
                long* next = (long*)node[0];
                GCHandle handle = GCHandle.FromIntPtr((IntPtr)node[2]);
                (handle.Target as IDisposable)?.Dispose();
                handle.Free();
                Module1.delete(node, 24);
                node = next;
            }

            head[0] = head[1] = (long)head;
            ((long*)m_pConnectedAssetCache)[1] = 0;
        }

        private unsafe void CacheConnectedProperty(AssetProperty property)
        {
            long* head = *(long**)m_pConnectedAssetCache;
            long* node = (long*)Module1.AllocateBlock(24);
            node[0] = (long)head;
            node[1] = head[1];
            node[2] = (long)GCHandle.ToIntPtr(GCHandle.Alloc(property));
            ((long*)head[1])[0] = (long)node;
            head[1] = (long)node;
            ((long*)m_pConnectedAssetCache)[1]++;
        }

        private bool ReuseMaterial(object key)
        {
            object index = m_materialKeys[key];
            if (index == null)
                return false;

            m_currentIndex = (int)index;
            return true;
        }

        private static ExtractorToolkitInterop.Color ToLmvColor(Color color, byte transparency)
        {
            return new ExtractorToolkitInterop.Color(color.Red / 255.0f, color.Green / 255.0f, color.Blue / 255.0f, 1.0f - transparency / 100.0f);
        }

        /// <summary>
        /// Finds the bitmap of a connected bitmap asset and copies it into the package; gives its
        /// name in the package, or null when it is found nowhere.
        /// </summary>
        private unsafe string AddTexture(string materialName, Asset bitmap)
        {
            var bitmapPath = bitmap?.FindByName("unifiedbitmap_Bitmap") as AssetPropertyString;
            if (string.IsNullOrEmpty(bitmapPath?.Value))
                return null;

            string found = null;
            SysTextureMgr textures = SysTextureMgr.Instance();
            if (textures.IsSystemTextureFile(bitmapPath.Value, MaterialLibraryVersion, ref found))
            {
                // A match in the numbered folders comes back relative to the library folder.
                if (!Path.IsPathRooted(found))
                    found = textures.SystemTexturePath + found;
            }
            else if (textures.FileExistsAtAddtionalPath(bitmapPath.Value, ref found))
            {
                found = found.Substring("file://".Length);
            }
            else
            {
                Log.Warn($"The texture {bitmapPath.Value} of material {materialName} is found nowhere; the material has no texture.");
                return null;
            }

            string source = found.Replace('\\', Path.DirectorySeparatorChar);
            string uri = "textures/" + Path.GetFileName(source);
            var entry = (autodesk.platform.assets.json.AssetEntry*)Module1.AllocateBlock(8);
            UTF8String* uriText = Module1.NewUtf8String(uri);
            UTF8String* sourceText = Module1.NewUtf8String(source);
            try
            {
                ulong size = (ulong)new FileInfo(source).Length;
                Module1.InitAssetEntry(entry, uriText, null, uriText, sourceText, size, size, null);
                if (!Module1.TryAddAsset(m_package, entry, false))
                {
                    Log.Warn($"The texture {source} of material {materialName} could not be added to the package.");
                    return null;
                }
                return uri;
            }
            finally
            {
                Module1.ReleaseAssetEntry(entry);
                Module1.delete(entry, 8);
                Module1.FreeUtf8String(uriText);
                Module1.FreeUtf8String(sourceText);
            }
        }

        /// <summary>
        /// Appends one material to the package: its name, definition, diffuse colour, opacity (the
        /// colour's alpha) and texture; it becomes the current material.
        /// </summary>
        private unsafe void WriteMaterial(string name, string definition, ExtractorToolkitInterop.Color color, string texture)
        {
            var stream = Module1.OpenMaterialWriter(m_package);
            bool written = WriteUtf8(stream, name, definition, true)
                && WriteUtf8(stream, "diffuse", $"[{Number(color.R)},{Number(color.G)},{Number(color.B)}]", false)
                && WriteUtf8(stream, "opacity", Number(color.A), false)
                && (texture == null || WriteUtf8(stream, "texture", "\"" + texture.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"", false));
            if (!written)
            {
                throw new InvalidOperationException($"The material {name} could not be written into the package.");
            }

            m_currentIndex = m_materialCount++;
        }

        private static unsafe bool WriteUtf8(autodesk.cloudplatform.package.MaterialWriterStream* stream, string first, string second, bool isEntry)
        {
            UTF8String* firstText = Module1.NewUtf8String(first);
            UTF8String* secondText = Module1.NewUtf8String(second);
            try
            {
                return isEntry
                    ? Module1.WriteMaterialEntry(stream, firstText, secondText)
                    : Module1.WriteMaterialPair(stream, firstText, secondText);
            }
            finally
            {
                Module1.FreeUtf8String(firstText);
                Module1.FreeUtf8String(secondText);
            }
        }

        private static string Number(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}

/*
 * Gathers surface colour and transparency overrides from a Revit view and its template, so callers
 * can look up an element's override colour by element id. ColorSettings holds one colour and
 * transparency pair, and its text form serves as a key. The manager keeps two maps, one from that
 * key to the settings and one from element UniqueId to the key, so elements with equal settings
 * share one stored object. Setup must run before TryGetOverrideColor. It processes the template
 * before the view, and category and filter passes before element overrides, with later results
 * merged over earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.Revit.DB;
using RVT2LMV.RvtExtractorUtils;

namespace RVT2LMV
{
    /// <summary>
    /// Pairs a colour with a transparency byte; ToString provides the key under which equal
    /// settings are stored once.
    /// </summary>
    public class ColorSettings
    {
        private Color m_color;
        private byte m_transparency;

        public ColorSettings(Color color, byte transparency)
        {
            m_color = color;
            m_transparency = transparency;
        }

        public ColorSettings()
        {
            // Mid grey with transparency 0 is the default that TryGetOverrideColor hands back when
            // an element has no override.
            m_color = new Color(127, 127, 127);
            m_transparency = 0;
        }

        public Color GetColor()
        {
            return m_color;
        }

        public byte GetTransparency()
        {
            return m_transparency;
        }

        /// <summary>
        /// A valid colour in the other settings replaces this one, and a transparency above 0
        /// replaces this transparency; a 0 never clears an existing value.
        /// </summary>
        public void Merge(ColorSettings otherColorSettings)
        {
            var otherColor = otherColorSettings.m_color;
            if (otherColor != null && otherColor.IsValid)
            {
                m_color = otherColorSettings.m_color;
            }

            byte otherColorSettingsTransparency = otherColorSettings.m_transparency;
            if (otherColorSettingsTransparency > 0)
            {
                m_transparency = otherColorSettingsTransparency;
            }
        }

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            // For colour (255,0,0) and transparency 50 the key is "R255G0B0_50", while an invalid
            // colour gives just "50".
            if (m_color.IsValid)
            {
                strBuilder.AppendFormat("R{0}G{1}B{2}_", m_color.Red.ToString(), m_color.Green.ToString(), m_color.Blue.ToString());
            }
            strBuilder.Append(m_transparency.ToString());
            return strBuilder.ToString();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ReadFromOverrideGraphicSettings(OverrideGraphicSettings ovgs, out ColorSettings colorSettings)
        {
            colorSettings = null;
            // Returns false with colorSettings null when Module1.HasPatternOverride rejects the
            // settings, or when there is neither a valid pattern colour nor a positive
            // transparency.
            if (!Module1.HasPatternOverride(ovgs))
            {
                return false;
            }

            var ovgsSurfaceForegroundPatternColor = ovgs.SurfaceForegroundPatternColor;

            if (!ovgsSurfaceForegroundPatternColor.IsValid &&
                ovgs.Transparency <= 0)
            {
                return false;
            }

            colorSettings = new ColorSettings(ovgsSurfaceForegroundPatternColor, (byte)ovgs.Transparency);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(ColorSettings cs1, ColorSettings cs2)
        {
            // A null on either side, including both, compares unequal, which is why callers test
            // for null through (object) casts; a plain != null would always be true. Equals is
            // reference equality here, so distinct objects fall through to comparing fields.
            if ((object)cs1 != null && (object)cs2 != null)
            {
                if (cs1.Equals(cs2))
                {
                    return true;
                }

                return
                 cs1.m_transparency == cs2.m_transparency &&
                 Module1.ColorsEqual(cs1.m_color, cs2.m_color);
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(ColorSettings cs1, ColorSettings cs2)
        {
            return !(cs1 == cs2);
        }

        private void initialize(Color color, byte transparency)
        {
            m_color = color;
            m_transparency = transparency;
        }
    }

    public partial class VisibilityGraphicsOverridesManager
    {

        /// <summary>
        /// Maps a ToString key to its settings, so elements with equal settings share one entry.
        /// </summary>
        private readonly IDictionary<String, ColorSettings> m_colorSettingsMap;
        /// <summary>
        /// Maps an element UniqueId to a key in m_colorSettingsMap.
        /// </summary>
        private readonly IDictionary<String, String> m_element2ColorSettings;

        private readonly Document m_dbDocument;
        private readonly View m_view;

        public VisibilityGraphicsOverridesManager(Document dbdoc, View view)
        {
            m_dbDocument = dbdoc;
            m_view = view;
            m_colorSettingsMap = new Dictionary<String, ColorSettings>();
            m_element2ColorSettings = new Dictionary<String, String>();
        }

        /// <summary>
        /// The template is applied first so that the view's own overrides merge over it. It is
        /// skipped when it is missing or does not allow graphics overrides.
        /// </summary>
        public void Setup()
        {
            if (m_view.ViewTemplateId != ElementId.InvalidElementId)
            {
                var viewTemplate = m_dbDocument.GetElement(m_view.ViewTemplateId) as View;

                if (viewTemplate != null && viewTemplate.AreGraphicsOverridesAllowed())
                {
                    InternalSetup(viewTemplate);
                }
            }

            InternalSetup(m_view);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool TryGetOverrideColor (Document doc, ElementId id, out ColorSettings colorSettings)
        {
            var el = doc.GetElement(id);
            if (el == null)
            {
                colorSettings = null;
                return false;
            }

            var uuid = el.UniqueId;
            // The element is disposed once its UniqueId is read, since lookups go by UniqueId
            // only.
            el.Dispose();

            colorSettings = GetColorForElement(uuid);
            if ((object)colorSettings != null)
            {
                return true;
            }

            // On a miss the caller still receives default grey settings, but false tells it that
            // no override exists.
            colorSettings = new ColorSettings();
            return false;
        }

        private void InternalSetup(View view)
        {
            // The host document is added after its linked documents, and the category and filter
            // passes receive all of them.
            List<Document> linkedDocs = REUtils.Instance().GetLinkedDocuments(m_dbDocument);
            linkedDocs.Add(m_dbDocument);

            InternalSetupForCateoryOverride(view, linkedDocs);
            InternalSetupForFilterOverride(view, linkedDocs);

            // Element overrides are read only for views that are not templates.
            if (!view.IsTemplate)
            {
                InternalSetupForElementsOverride(view);
            }
        }

        private void InternalSetupForElementsOverride(View view)
        {
            // Only the host document's non-type elements are scanned, not those of linked
            // documents.
            var elementIds = new FilteredElementCollector(m_dbDocument).WhereElementIsNotElementType().ToElementIds();

            Element el;

            ColorSettings colorSettings = null;

            foreach (ElementId id in elementIds)
            {
                el = m_dbDocument.GetElement(id);
                if (el == null) continue;

                OverrideGraphicSettings ovgs = view.GetElementOverrides(id);

                colorSettings = null;
                if (ColorSettings.ReadFromOverrideGraphicSettings(ovgs, out colorSettings))
                {
                    AddOrUpdateColorForElement(el.UniqueId, colorSettings);
                }
                else if (!ovgs.IsSurfaceForegroundPatternVisible)
                {
                    // With no readable override but a hidden surface pattern, settings from
                    // earlier passes are adjusted. A positive inherited transparency is kept
                    // together with this override's pattern colour; otherwise the element's
                    // mapping is dropped.
                    var parentColorSettings = GetColorForElement(el.UniqueId);
                    if ((object)parentColorSettings != null)
                    {
                        if (parentColorSettings.GetTransparency() > 0)
                        {
                            colorSettings = new ColorSettings(ovgs.SurfaceForegroundPatternColor, parentColorSettings.GetTransparency());

                            var colorSettingsKey = colorSettings.ToString();
                            m_colorSettingsMap[colorSettingsKey] = colorSettings;
                            m_element2ColorSettings[el.UniqueId] = colorSettingsKey;
                        }
                        else
                        {
                            m_element2ColorSettings.Remove(el.UniqueId);
                        }
                    }
                }

                // Each element is disposed after its overrides are read.
                el.Dispose();
            }
        }

        private void AddOrUpdateColorForElement(string elementUniqueId, ColorSettings color)
        {
            ColorSettings colorSettings = GetColorForElement(elementUniqueId);
            if ((object)colorSettings != null)
            {
                // Equal settings leave the mapping untouched. Differing ones are merged into a
                // copy, because the stored object may be shared by other elements through its key.
                if (colorSettings != color)
                {
                    var cloned = new ColorSettings(colorSettings.GetColor(), colorSettings.GetTransparency());
                    cloned.Merge(color);
                    colorSettings = cloned;
                }
                else
                {
                    return;
                }
            }
            else
            {
                // A fresh copy keeps the caller's object out of the shared map.
                colorSettings = new ColorSettings(color.GetColor(), color.GetTransparency());
            }

            var key = colorSettings.ToString();
            // Storing under the key replaces any entry with the same key, and that entry already
            // held the same values.
            m_colorSettingsMap[key] = colorSettings;
            m_element2ColorSettings[elementUniqueId] = key;
        }

        private ColorSettings GetColorForElement(string elementUniqueId)
        {
            ColorSettings colorSettings = null;
            string colorSettingsKey = null;

            // Returns null if the element has no key or the key has no entry.
            if (m_element2ColorSettings.TryGetValue(elementUniqueId, out colorSettingsKey))
            {
                colorSettings = null;
                if (m_colorSettingsMap.TryGetValue(colorSettingsKey, out colorSettings))
                {
                    return colorSettings;
                }
            }

            return null;
        }
    }
}

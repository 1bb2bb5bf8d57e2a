// Stand-in for the CAD host API (views and graphic overrides): plain data and real maths, not the host.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum ViewDetailLevel
    {
        Undefined,
        Coarse,
        Medium,
        Fine
    }

    // Overrides are stored per element, category and filter; an id without one gets defaults.
    public class View : Element
    {
        private readonly Dictionary<ElementId, OverrideGraphicSettings> m_elementOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> m_categoryOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> m_filterOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private readonly List<ElementId> m_filters = new List<ElementId>();

        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public bool IsTemplate { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;

        /// <summary>
        /// Fixed at true in this stub; Revit returns false for view types that do not support
        /// graphic overrides.
        /// </summary>
        public bool AreGraphicsOverridesAllowed() => true;

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) => Lookup(m_elementOverrides, elementId);

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            m_elementOverrides[elementId] = overrideGraphicSettings.Copy();
        }

        public OverrideGraphicSettings GetCategoryOverrides(ElementId categoryId) => Lookup(m_categoryOverrides, categoryId);

        public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings overrideGraphicSettings)
        {
            m_categoryOverrides[categoryId] = overrideGraphicSettings.Copy();
        }

        public ICollection<ElementId> GetFilters() => new List<ElementId>(m_filters);

        public OverrideGraphicSettings GetFilterOverrides(ElementId filterElementId) => Lookup(m_filterOverrides, filterElementId);

        public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            // This stub silently adds a filter that the view does not have yet. Revit throws
            // unless the filter has first been added to the view with AddFilter.
            if (!m_filters.Contains(filterElementId))
                m_filters.Add(filterElementId);
            m_filterOverrides[filterElementId] = overrideGraphicSettings.Copy();
        }

        private static OverrideGraphicSettings Lookup(Dictionary<ElementId, OverrideGraphicSettings> overrides, ElementId id)
        {
            return overrides.TryGetValue(id, out OverrideGraphicSettings settings) ? settings.Copy() : new OverrideGraphicSettings();
        }
    }

    // CameraInfo is orthographic with unit extents by default.
    public class View3D : View
    {
        private ViewOrientation3D m_orientation = new ViewOrientation3D(XYZ.Zero, XYZ.BasisZ, XYZ.BasisY);
        private BoundingBoxXYZ m_sectionBox = new BoundingBoxXYZ();

        public CameraInfo CameraInfo { get; set; } = new CameraInfo(false, 1.0, 1.0, 1.0);
        public bool IsSectionBoxActive { get; set; }

        public ViewOrientation3D GetOrientation() => m_orientation;

        public void SetOrientation(ViewOrientation3D newViewOrientation3D)
        {
            m_orientation = newViewOrientation3D;
        }

        public BoundingBoxXYZ GetSectionBox() => new BoundingBoxXYZ(m_sectionBox);

        public void SetSectionBox(BoundingBoxXYZ boundingBox)
        {
            m_sectionBox = new BoundingBoxXYZ(boundingBox);
        }
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            EyePosition = eyePosition;
            UpDirection = upDirection;
            ForwardDirection = forwardDirection;
        }

        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    // Defaults: no colour override, both surface patterns visible, opaque.
    public class OverrideGraphicSettings
    {
        public Color SurfaceForegroundPatternColor { get; private set; } = Color.InvalidColorValue;
        public Color SurfaceBackgroundPatternColor { get; } = Color.InvalidColorValue;
        public bool IsSurfaceForegroundPatternVisible { get; } = true;
        public bool IsSurfaceBackgroundPatternVisible { get; } = true;
        public int Transparency { get; private set; }

        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color)
        {
            SurfaceForegroundPatternColor = color;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            // This stub stores any integer; Revit accepts only transparency values from 0 to 100
            // and throws for others.
            Transparency = transparency;
            return this;
        }

        internal OverrideGraphicSettings Copy() => (OverrideGraphicSettings)MemberwiseClone();
    }

    // A view filter: the categories it applies to and the filter that elements must pass.
    public class ParameterFilterElement : Element
    {
        private readonly List<ElementId> m_categories;
        private readonly ElementFilter m_elementFilter;

        public ParameterFilterElement(string name, IEnumerable<ElementId> categories, ElementFilter elementFilter)
        {
            Name = name;
            m_categories = new List<ElementId>(categories);
            m_elementFilter = elementFilter;
        }

        public ICollection<ElementId> GetCategories() => new List<ElementId>(m_categories);

        public ElementFilter GetElementFilter() => m_elementFilter;
    }
}

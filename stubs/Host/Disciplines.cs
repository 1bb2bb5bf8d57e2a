// Stand-in for the CAD host API (rooms, spaces, reinforcement): plain data and real maths, not the host.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum MultiplanarOption
    {
        IncludeOnlyPlanarCurves,
        IncludeAllMultiplanarCurves
    }

    // BarPositionCurves holds, per bar position, its centreline curves in model coordinates.
    public abstract class RebarElement : Element
    {
        private readonly HashSet<ElementId> m_solidViews = new HashSet<ElementId>();

        public IList<IList<Curve>> BarPositionCurves { get; } = new List<IList<Curve>>();
        public int NumberOfBarPositions => BarPositionCurves.Count;

        public bool IsSolidInView(View3D view) => view != null && m_solidViews.Contains(view.Id);

        public void SetSolidInView(View3D view, bool solid)
        {
            if (solid)
                m_solidViews.Add(view.Id);
            else
                m_solidViews.Remove(view.Id);
        }
    }

    public class Rebar : RebarElement
    {
        public IList<Curve> GetTransformedCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius,
            MultiplanarOption multiplanarOption, int barPositionIndex)
        {
            // The flags are ignored and the stored curves come back unchanged, whereas Revit drops
            // hooks or bend radii or adjusts for self-intersection when they are set.
            return new List<Curve>(BarPositionCurves[barPositionIndex]);
        }
    }

    public class RebarInSystem : RebarElement
    {
        public IList<Curve> GetTransformedCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius, int barPositionIndex)
        {
            return new List<Curve>(BarPositionCurves[barPositionIndex]);
        }
    }
}

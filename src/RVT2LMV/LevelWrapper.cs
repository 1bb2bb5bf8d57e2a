/*
 * Wraps a Revit Level so that callers can get the id of its associated plan view.
 */
using Autodesk.Revit.DB;
using log4net;

namespace RVT2LMV
{
    public class LevelWrapper
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(LevelWrapper));

        public LevelWrapper(Level level)
        {
            m_level = level;
        }

        public ElementId AssociatedPlanViewId
        {
            get
            {

                // A null level, or a null result from the lookup, gives InvalidElementId instead
                // of null.
                return m_level?.FindAssociatedPlanViewId() ?? ElementId.InvalidElementId;
            }

        }

        private Level m_level;
    }
}

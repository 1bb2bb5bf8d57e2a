/*
 * Holds the meshes and curve point lists of one symbol, keyed by material id in the same shapes
 * InstanceGeometry uses, and identified by the symbol unique id given at construction. Dispose
 * clears both collections.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RVT2LMV
{
    public class SymbolGeometry: IDisposable
    {
        private readonly string _symbolUniqueId;
        //Geometry is a dictionary in order to keep track of materials 
        //associated to the geometries
        private IDictionary<uint, TriMesh> _geometry;
        /// <summary>
        /// Per material id, a list of polylines, each an ordered list of points.
        /// </summary>
        private IDictionary<uint, IList<IList<XYZ>>> _curvesList;

        public SymbolGeometry(string symbolUniqueId)
        {
            _symbolUniqueId = symbolUniqueId;
            _geometry = new Dictionary<uint, TriMesh>();
            _curvesList = new Dictionary<uint, IList<IList<XYZ>>>();
        }

        /// <summary>
        /// The TriMesh values are only removed, not disposed. The setters accept null, which is why
        /// each dictionary is checked first.
        /// </summary>
        private void ReleaseResources()
        {
            if(null!=_geometry)
            {
                _geometry.Clear();
                if (_geometry is IDisposable)
                    (_geometry as IDisposable).Dispose();
            }
            if (null != _curvesList)
            {
                _curvesList.Clear();
                if (_curvesList is IDisposable)
                    (_curvesList as IDisposable).Dispose();
            }
        }

        public IDictionary<uint, TriMesh> Geometry
        {
            get
            {
                return _geometry;
            }
            set
            {
                _geometry = value;
            }
        }
        public IDictionary<uint, IList<IList<XYZ>>> CurvesList
        {
            get
            {
                return _curvesList;
            }
            set
            {
                _curvesList = value;
            }
        }

        /// <summary>
        /// The invalid element id's integer value, the same value InstanceGeometry starts its
        /// SymbolId with.
        /// </summary>
        public static int InvalidSymbolId
        {
            get
            {
                return ElementId.InvalidElementId.IntegerValue;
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
    }
}

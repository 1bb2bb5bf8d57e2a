// Stand-in for the CAD host API (geometry): plain data and real maths, not the host.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    default: throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DistanceTo(XYZ source) => Subtract(source).GetLength();

        public XYZ Normalize()
        {
            double length = GetLength();
            return length > 0 ? Divide(length) : new XYZ(X, Y, Z);
        }

        public bool IsAlmostEqualTo(XYZ source)
        {
            return Math.Abs(X - source.X) <= 1e-9 && Math.Abs(Y - source.Y) <= 1e-9 && Math.Abs(Z - source.Z) <= 1e-9;
        }

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);
        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);
        public static XYZ operator -(XYZ source) => new XYZ(-source.X, -source.Y, -source.Z);
        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);
        public static XYZ operator /(XYZ left, double value) => left.Divide(value);
    }

    public class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
    }

    public class Transform : IDisposable
    {
        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        private Transform()
        {
            Origin = XYZ.Zero;
            BasisX = XYZ.BasisX;
            BasisY = XYZ.BasisY;
            BasisZ = XYZ.BasisZ;
        }

        public static Transform Identity => new Transform();

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public bool IsIdentity
        {
            get
            {
                return Origin.IsAlmostEqualTo(XYZ.Zero) && BasisX.IsAlmostEqualTo(XYZ.BasisX)
                    && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);
            }
        }

        public static Transform CreateTranslation(XYZ vector)
        {
            return new Transform { Origin = vector };
        }

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;

        // The inverse of p -> M p + o is q -> M^-1 q - M^-1 o; the rows of M^-1 are the
        // cross products of the basis vectors divided by the determinant.
        public Transform Inverse
        {
            get
            {
                double det = BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
                if (Math.Abs(det) < 1e-12)
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transform is not invertible.");

                XYZ row0 = BasisY.CrossProduct(BasisZ) / det;
                XYZ row1 = BasisZ.CrossProduct(BasisX) / det;
                XYZ row2 = BasisX.CrossProduct(BasisY) / det;
                var inverse = new Transform
                {
                    BasisX = new XYZ(row0.X, row1.X, row2.X),
                    BasisY = new XYZ(row0.Y, row1.Y, row2.Y),
                    BasisZ = new XYZ(row0.Z, row1.Z, row2.Z)
                };
                inverse.Origin = -inverse.OfVector(Origin);
                return inverse;
            }
        }

        // this.Multiply(right) applies right first, then this.
        public Transform Multiply(Transform right)
        {
            return new Transform
            {
                Origin = OfPoint(right.Origin),
                BasisX = OfVector(right.BasisX),
                BasisY = OfVector(right.BasisY),
                BasisZ = OfVector(right.BasisZ)
            };
        }

        public void Dispose()
        {
        }
    }

    public class BoundingBoxXYZ
    {
        private Transform m_transform = Transform.Identity;

        public BoundingBoxXYZ()
        {
            Min = XYZ.Zero;
            Max = XYZ.Zero;
        }

        public BoundingBoxXYZ(BoundingBoxXYZ source)
        {
            Min = source.Min;
            Max = source.Max;
            m_transform = new Transform(source.m_transform);
        }

        public XYZ Min { get; set; }
        public XYZ Max { get; set; }

        public Transform Transform
        {
            get => new Transform(m_transform);
            set => m_transform = new Transform(value);
        }

        public XYZ get_Bounds(int bound)
        {
            switch (bound)
            {
                case 0: return Min;
                case 1: return Max;
                default: throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(bound));
            }
        }

        public void set_Bounds(int bound, XYZ value)
        {
            switch (bound)
            {
                case 0: Min = value; break;
                case 1: Max = value; break;
                default: throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(bound));
            }
        }
    }

    public class Plane
    {
        private Plane(XYZ normal, XYZ origin)
        {
            Normal = normal.Normalize();
            Origin = origin;
        }

        public XYZ Origin { get; }
        public XYZ Normal { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);
    }

    public abstract class GeometryObject
    {
        /// <summary>
        /// This stub gives GraphicsStyleId a public setter; in Revit it is read-only.
        /// </summary>
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
    }

    // A bound curve maps a parameter range [GetEndParameter(0), GetEndParameter(1)] to points.
    // Evaluate(t, true) maps t in [0, 1] onto that range.
    public abstract class Curve : GeometryObject
    {
        protected double m_start;
        protected double m_end;

        /// <summary>
        /// Fixed at true in this stub; in Revit it is false for an unbound curve, such as one made
        /// by Line.CreateUnbound.
        /// </summary>
        public bool IsBound => true;
        public virtual bool IsCyclic => false;
        public abstract double Length { get; }

        public double GetEndParameter(int index)
        {
            switch (index)
            {
                case 0: return m_start;
                case 1: return m_end;
                default: throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(index));
            }
        }

        public XYZ GetEndPoint(int index) => EvaluateAt(GetEndParameter(index));

        public XYZ Evaluate(double parameter, bool normalized)
        {
            return EvaluateAt(normalized ? m_start + parameter * (m_end - m_start) : parameter);
        }

        protected abstract XYZ EvaluateAt(double parameter);
    }

    public class Line : Curve
    {
        private Line(XYZ origin, XYZ direction, double length)
        {
            Origin = origin;
            Direction = direction.Normalize();
            m_start = 0;
            m_end = length;
        }

        public XYZ Origin { get; }
        public XYZ Direction { get; }
        public override double Length => m_end - m_start;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double length = endpoint1.DistanceTo(endpoint2);
            // This stub rejects only near-zero spans. Revit rejects any line shorter than the
            // application's short-curve tolerance, which is far larger than 1e-9, so this stub
            // accepts short lines that Revit refuses.
            if (length < 1e-9)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The end points are too close.");
            return new Line(endpoint1, endpoint2 - endpoint1, length);
        }

        protected override XYZ EvaluateAt(double parameter) => Origin + Direction * parameter;
    }

    // Angle-parametrised: point(t) = Center + Radius (cos t XDirection + sin t YDirection).
    public class Arc : Curve
    {
        private readonly XYZ m_center;
        private readonly double m_radius;
        private readonly XYZ m_xDirection;
        private readonly XYZ m_yDirection;

        private Arc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            m_center = center;
            m_radius = radius;
            m_xDirection = xAxis.Normalize();
            m_yDirection = yAxis.Normalize();
            m_start = startAngle;
            m_end = endAngle;
        }

        public override bool IsCyclic => true;
        public override double Length => m_radius * (m_end - m_start);

        /// <summary>
        /// This stub checks no argument: it normalizes the axes rather than validating them, and an
        /// end angle below the start angle gives a negative Length. Revit rejects a non-positive
        /// radius, and an end angle that is not greater than the start angle.
        /// </summary>
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            return new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);
        }

        protected override XYZ EvaluateAt(double parameter)
        {
            return m_center + m_xDirection * (m_radius * Math.Cos(parameter)) + m_yDirection * (m_radius * Math.Sin(parameter));
        }
    }

    // Angle-parametrised: point(t) = Center + RadiusX cos t XDirection + RadiusY sin t YDirection.
    public class Ellipse : Curve
    {
        private readonly XYZ m_center;
        private readonly double m_radiusX;
        private readonly double m_radiusY;
        private readonly XYZ m_xDirection;
        private readonly XYZ m_yDirection;

        private Ellipse(XYZ center, double radiusX, double radiusY, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter)
        {
            m_center = center;
            m_radiusX = radiusX;
            m_radiusY = radiusY;
            m_xDirection = xAxis.Normalize();
            m_yDirection = yAxis.Normalize();
            m_start = startParameter;
            m_end = endParameter;
        }

        public override bool IsCyclic => true;

        // Summed chords of 1000 segments; close enough for a stand-in.
        public override double Length
        {
            get
            {
                // A chord is never longer than the stretch of curve it spans, so this sum slightly
                // underestimates the exact length that Revit reports.
                const int segments = 1000;
                double length = 0;
                XYZ previous = EvaluateAt(m_start);
                for (int i = 1; i <= segments; i++)
                {
                    XYZ current = EvaluateAt(m_start + (m_end - m_start) * i / segments);
                    length += previous.DistanceTo(current);
                    previous = current;
                }
                return length;
            }
        }

        public static Ellipse Create(XYZ center, double radiusX, double radiusY, double startParameter, double endParameter, XYZ xAxis, XYZ yAxis)
        {
            return new Ellipse(center, radiusX, radiusY, xAxis, yAxis, startParameter, endParameter);
        }

        protected override XYZ EvaluateAt(double parameter)
        {
            return m_center + m_xDirection * (m_radiusX * Math.Cos(parameter)) + m_yDirection * (m_radiusY * Math.Sin(parameter));
        }
    }

    // A solid is given as its triangulated shells when it is built.
    public class Solid : GeometryObject
    {
        private readonly List<TriangulatedShellComponent> m_shells;

        public Solid(IEnumerable<TriangulatedShellComponent> shells)
        {
            m_shells = new List<TriangulatedShellComponent>(shells);
        }

        internal IList<TriangulatedShellComponent> Shells => m_shells;
    }

    // Tessellation returns the triangles the solid was built with, whatever the controls.
    public class SolidOrShellTessellationControls
    {
    }

    public static class SolidUtils
    {
        public static TriangulatedSolidOrShell TessellateSolidOrShell(Solid solidOrShell, SolidOrShellTessellationControls tessellationControls)
        {
            return new TriangulatedSolidOrShell(solidOrShell.Shells);
        }
    }

    public class TriangulatedSolidOrShell
    {
        private readonly IList<TriangulatedShellComponent> m_shells;

        internal TriangulatedSolidOrShell(IList<TriangulatedShellComponent> shells)
        {
            m_shells = shells;
        }

        /// <summary>
        /// Fixed at true in this stub; in Revit it becomes false once the object has been disposed.
        /// </summary>
        public bool IsValidObject => true;
        public int ShellComponentCount => m_shells.Count;

        public TriangulatedShellComponent GetShellComponent(int component) => m_shells[component];
    }

    public class TriangulatedShellComponent
    {
        private readonly List<XYZ> m_vertices;
        private readonly List<TriangleInShellComponent> m_triangles;

        public TriangulatedShellComponent(IEnumerable<XYZ> vertices, IEnumerable<TriangleInShellComponent> triangles)
        {
            m_vertices = new List<XYZ>(vertices);
            m_triangles = new List<TriangleInShellComponent>(triangles);
        }

        public int VertexCount => m_vertices.Count;
        public int TriangleCount => m_triangles.Count;

        public XYZ GetVertex(int vertexIndex) => m_vertices[vertexIndex];
        public TriangleInShellComponent GetTriangle(int triangleIndex) => m_triangles[triangleIndex];
    }

    public class TriangleInShellComponent
    {
        public TriangleInShellComponent(int vertexIndex0, int vertexIndex1, int vertexIndex2)
        {
            VertexIndex0 = vertexIndex0;
            VertexIndex1 = vertexIndex1;
            VertexIndex2 = vertexIndex2;
        }

        public int VertexIndex0 { get; }
        public int VertexIndex1 { get; }
        public int VertexIndex2 { get; }
    }
}

// Stand-in for the extractor toolkit that the library is built against (ExtractorToolkitInterop,
// Autodesk.ExtractorUtility and its Log and Helpers namespaces, Utility): plain data holders with
// the members the library calls, not the toolkit itself.
using System;

namespace ExtractorToolkitInterop
{
    public class Float3
    {
        private readonly float[] m_values = new float[3];

        public Float3() { }

        public Float3(float x, float y, float z) { Set(x, y, z); }

        public void Set(float x, float y, float z)
        {
            m_values[0] = x;
            m_values[1] = y;
            m_values[2] = z;
        }

        public float Get(int index) => m_values[index];
    }

    public class Double3
    {
        private readonly double[] m_values;

        public Double3(double x, double y, double z) { m_values = new[] { x, y, z }; }

        public double Get(int index) => m_values[index];
    }

    public class Int3
    {
        private readonly int[] m_values;

        public Int3(int a, int b, int c) { m_values = new[] { a, b, c }; }

        public int Get(int index) => m_values[index];
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }

        public double U { get; }
        public double V { get; }
    }

    public class Color
    {
        public Color(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }

        public float R { get; }
        public float G { get; }
        public float B { get; }
        public float A { get; }
    }

    public static class ExceptionReporter
    {
        public static void Report(string message, Exception exception)
        {
            Console.Error.WriteLine("{0}: {1}", message, exception?.Message);
        }
    }

    public class CameraInformation
    {
        public float TargetDistance { get; set; }
        public float FOV { get; set; }
        public bool IsPerspective { get; set; }
        public Float3 CameraPosition { get; } = new Float3();
        public Float3 ForwardDirection { get; } = new Float3();
        public Float3 UpDirection { get; } = new Float3();
        public float AspectRatio { get; set; }
        public float OrthoHeight { get; set; }
    }

    public enum GeometryNodeMessageType { GeometryError, GeometryWarning }

    public class GeometryNodeMessage
    {
        public GeometryNodeMessage(GeometryNodeMessageType type, int code, string nodeId, string message)
        {
            NodeId = nodeId;
            Message = message;
        }

        public string NodeId { get; }
        public string Message { get; }
    }
}

namespace Autodesk.ExtractorUtility
{
    public class SubCategory
    {
    }

    public class CategoryAndFamilyName
    {
    }

    public static class ErrorCodes
    {
        public const int SystemFailedToProcessElementGeometry = 1001;
    }
}

namespace Autodesk.ExtractorUtility.Helpers
{
    public class ModelInformation
    {
    }
}

namespace Autodesk.ExtractorUtility.Log
{
    public static class AccumulativeLogTimer
    {
        // Measures the time spent inside one named block; the stand-in keeps no totals.
        public sealed class Accumulator : IDisposable
        {
            public Accumulator(string name) { }

            public void Dispose() { }
        }
    }
}

namespace Utility
{
    public class View3DInformation
    {
        public bool IsMasterView { get; set; }
    }
}

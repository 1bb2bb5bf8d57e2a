// Stand-in for the CAD host API (exceptions): plain data and real maths, not the host.
namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message)
            : base(message)
        {
        }
    }

    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message)
            : base(message)
        {
        }
    }

    public class ArgumentOutOfRangeException : System.ArgumentOutOfRangeException
    {
        public ArgumentOutOfRangeException(string paramName)
            : base(paramName)
        {
        }
    }
}

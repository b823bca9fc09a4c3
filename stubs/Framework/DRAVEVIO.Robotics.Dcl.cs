// Stand-in for the robot controller library's error type.
namespace DRAVEVIO.Robotics.Dcl
{
    using System;

    public class GeneralException : Exception
    {
        public GeneralException(string message, Exception innerException) : base(message, innerException)
        {
            HResult = innerException.HResult;
        }
    }
}

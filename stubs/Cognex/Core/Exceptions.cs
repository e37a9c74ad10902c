// Stand-in for the vision library: the errors it reports; none derives from another of them.
using System;

namespace Cognex.InSight
{
    public class CvsException : Exception
    {
        public CvsException(string message = null) : base(message)
        {
        }
    }

    public class CvsExpressionException : CvsException
    {
        public CvsExpressionException(string message) : base(message)
        {
        }
    }

    public class CvsFileNotFoundException : CvsException
    {
        public CvsFileNotFoundException(string message = "The file was not found.") : base(message)
        {
        }
    }

    public class CvsFileOperationFailedException : CvsException
    {
        public CvsFileOperationFailedException(string message) : base(message)
        {
        }
    }

    public class CvsInSightLockedException : CvsException
    {
    }

    public class CvsInvalidLogonException : CvsException
    {
        public CvsInvalidLogonException(string message = "The user name or password is not valid.") : base(message)
        {
        }
    }

    public class CvsLiveAcquisitionException : CvsException
    {
    }

    public class CvsNetworkException : CvsException
    {
        public CvsNetworkException(string message = "The sensor cannot be reached on the network.") : base(message)
        {
        }
    }

    public class CvsNotConnectedException : CvsException
    {
        public CvsNotConnectedException(string message = "The sensor is not connected.") : base(message)
        {
        }
    }

    public class CvsNotEnoughCellsException : CvsException
    {
    }

    public class CvsNotOfflineException : CvsException
    {
        public CvsNotOfflineException(string message = "The sensor must be offline.") : base(message)
        {
        }
    }

    public class CvsSensorAlreadyConnectedException : CvsException
    {
    }
}

namespace Cognex.InSight.NativeMode
{
    public class CvsNativeModeResponseException : CvsException
    {
    }

    public class CvsNativeModeTimeoutException : CvsException
    {
    }
}

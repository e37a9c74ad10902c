// Stand-in for the vision library: the errors it reports; none derives from another of them.
using System;

namespace Cognex.InSight
{
    public class CvsException : Exception
    {
        public CvsException(string message) : base(message)
        {
        }
    }

    public class CvsExpressionException : CvsException
    {
        public CvsExpressionException(string message = "The expression is not valid.") : base(message)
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
        public CvsFileOperationFailedException(string message = "The file operation failed.") : base(message)
        {
        }
    }

    public class CvsInSightLockedException : CvsException
    {
        public CvsInSightLockedException(string message = "The sensor is locked.") : base(message)
        {
        }
    }

    public class CvsInvalidLogonException : CvsException
    {
        public CvsInvalidLogonException(string message = "The user name or password is not valid.") : base(message)
        {
        }
    }

    public class CvsLiveAcquisitionException : CvsException
    {
        public CvsLiveAcquisitionException(string message = "Not possible during live acquisition.") : base(message)
        {
        }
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
        public CvsNotEnoughCellsException(string message = "The job has not enough cells.") : base(message)
        {
        }
    }

    public class CvsNotOfflineException : CvsException
    {
        public CvsNotOfflineException(string message = "The sensor must be offline.") : base(message)
        {
        }
    }

    public class CvsSensorAlreadyConnectedException : CvsException
    {
        public CvsSensorAlreadyConnectedException(string message = "The sensor is already connected.") : base(message)
        {
        }
    }
}

namespace Cognex.InSight.NativeMode
{
    public class CvsNativeModeResponseException : CvsException
    {
        public CvsNativeModeResponseException(string message = "The sensor gave an unexpected answer.") : base(message)
        {
        }
    }

    public class CvsNativeModeTimeoutException : CvsException
    {
        public CvsNativeModeTimeoutException(string message = "The sensor did not answer in time.") : base(message)
        {
        }
    }
}

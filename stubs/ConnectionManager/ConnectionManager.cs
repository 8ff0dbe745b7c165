// Stand-in for PrireLor.ConnectionManager, the wrapper over the Windows Mobile Connection Manager
// (cellcore's ConnMgr functions) that opens the device's cellular data connection. This host's
// network is always up: a requested connection is at once Connected, under a new non-zero handle
// that stays valid until it is released.
using System;
using System.Collections.Generic;

namespace PrireLor
{
    public class ConnectionManager
    {
        private const int S_OK = 0;
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        private static int _lastHandle = 0;
        private static List<IntPtr> _openHandles = new List<IntPtr>();

        public enum ConnMgrStatus
        {
            Unknown = 0x00,
            Connected = 0x10
        }

        public enum ConnMgrPriority
        {
            HighPriorityBackground = 0x0200
        }

        /// <summary>
        /// The connection request: the destination network and the priority.
        /// </summary>
        public class ConnMgrConnectionInfo
        {
            private Guid _destination;
            private ConnMgrPriority _priority;

            public ConnMgrConnectionInfo(Guid destination, ConnMgrPriority priority)
            {
                _destination = destination;
                _priority = priority;
            }
        }

        /// <summary>
        /// Opens a connection and waits up to timeout ms for it. Here it is up at once.
        /// </summary>
        public static int ConnMgrEstablishConnectionSync(ConnMgrConnectionInfo connectionInfo, ref IntPtr connection,
            uint timeout, ref ConnMgrStatus status)
        {
            connection = new IntPtr(++_lastHandle);
            _openHandles.Add(connection);
            status = ConnMgrStatus.Connected;
            return S_OK;
        }

        /// <summary>
        /// The status of an open connection. A handle that is not open leaves status unchanged.
        /// </summary>
        public static int ConnMgrConnectionStatus(IntPtr connection, ref ConnMgrStatus status)
        {
            if (!_openHandles.Contains(connection))
            {
                return E_INVALIDARG;
            }
            status = ConnMgrStatus.Connected;
            return S_OK;
        }

        /// <summary>
        /// Releases a connection; the device keeps the link for cache seconds more, which does not
        /// apply here.
        /// </summary>
        public static int ConnMgrReleaseConnection(IntPtr connection, int cache)
        {
            return _openHandles.Remove(connection) ? S_OK : E_INVALIDARG;
        }
    }
}

/*
 * Declares the COM event interface, by its fixed IID, that receives NLM_CONNECTIVITY values when
 * network connectivity changes.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable CS1591

namespace NETWORKLIST
{
    [ComImport, Guid("DCB00001-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface INetworkListManagerEvents 
    {
        void ConnectivityChanged([In] NLM_CONNECTIVITY newConnectivity);
    }
}

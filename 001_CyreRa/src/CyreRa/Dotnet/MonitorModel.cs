/*
 * Declares the lifecycle of a monitor: start its thread, close it or mark it over, ask whether it
 * is closed, and keep a sequence ID and its MonParameters.
 */
using System;

namespace CyreRa
{
    public interface MonitorModel
    {
        Boolean isMonitorClosed();
        void closeMonitor();

        void startMonitorThread();

        void setMonitorSeqnID(int monitorID);
        int getMonitorSeqnID();

        MonParameters getMonParameter();

        void setMonOver(Boolean isMonitorOver);
    }
}

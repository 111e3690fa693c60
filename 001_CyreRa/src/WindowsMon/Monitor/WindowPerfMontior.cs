/*
 * Plain holder that pairs a monitor's TcpClient, NetworkStream, WindowMonArgs,
 * WindowInstanceCounter and MonParameters through get/set pairs. The socket and stream are set
 * separately, and nothing here derives one from the other.
 */
using System.Net.Sockets;

namespace CyreRa.monitor
{
    public class WindowPerfMontior
    {
        // Variables declaration...
        private TcpClient                  socket;
        private NetworkStream              stream;
        private WindowMonArgs              winMonArgs;
        private WindowInstanceCounter      winInstanceCounter;
        private MonParameters              monParam;

        public void setMonParamNotRunning()
        {
            // Requires setMonParam to have been called first; otherwise monParam is null and this
            // throws.
            monParam.setMonNotRunning();
        }

        public void setMonParam(MonParameters monParam)
        {
            this.monParam = monParam;
        }

        public MonParameters getMonParam()
        {
            return monParam;
        }

        public void setWindowMonArgs(WindowMonArgs winMonArgs)
        {
            this.winMonArgs = winMonArgs;
        }

        public WindowMonArgs getWindowMonArgs()
        {
            return winMonArgs;
        }

        public TcpClient getSocket()
        {
            return socket;
        }

        public void setStream(NetworkStream stream)
        {
            this.stream = stream;
        }

        public NetworkStream getStream()
        {
            return stream;
        }

        public void setSocket(TcpClient socket)
        {
            this.socket = socket;
        }

        public void setWindowInstanceCounter(WindowInstanceCounter winInstanceCounter)
        {
            this.winInstanceCounter = winInstanceCounter;
        }

        public WindowInstanceCounter getWindowInstanceCounter()
        {
            return winInstanceCounter;
        }

        /// <summary>
        /// Delegates to the stored WindowInstanceCounter, so setWindowInstanceCounter must run
        /// before this is called.
        /// </summary>
        public bool getMonCounter()
        {
            return winInstanceCounter.getPerfCounter();
        }
    } // End WindowPerfMontior Class...
}

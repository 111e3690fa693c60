/*
 * Holds a protocol name and port string with Java-style accessors. Because toString, equals and
 * hashCode are lowercase, they are ordinary methods that string concatenation and hash-based
 * collections do not call.
 */
using System;

namespace CyreRa{
	public class ConnectionProtocolDTO{
	    private string connectionType;
	    private string port = "NA";
	
	    public ConnectionProtocolDTO(string connectionType, string port) {
	        this.connectionType = connectionType;
	        this.port = port;
	    }
	
	    public string getConnectionType() {
	        return connectionType;
	    }
	
	    public void setConnectionType(String connectionType) {
	        this.connectionType = connectionType;
	    }
	
	    public string getPort() {
	        return port;
	    }
	
	    public void setPort(String port) {
	        this.port = port;
	    }
	
	    public string toString() {
	        return "ConnectionProtocolDTO [connectionType=" + connectionType
	                + ", port=" + port + "]";
	    }
	
	    public bool equals(Object obj) {
	        
	        bool flag=false;
	
	        // Both fields must match by case-sensitive string equality. A null connectionType or
	        // port on this instance throws.
	        if (obj != null && obj is ConnectionProtocolDTO) {
	            flag = (connectionType.Equals(((ConnectionProtocolDTO) obj).getConnectionType()) && 
	                    port.Equals(((ConnectionProtocolDTO) obj).getPort()));
	        }
	
	        return flag;
	    }
	
	    public bool checkConnectionTypeEqual(Object obj) {
	        bool flag=false;
	
	        if (obj != null && obj is ConnectionProtocolDTO) {
	            // Compares the protocol name only and ignores the port.
	            flag = (connectionType.Equals(((ConnectionProtocolDTO) obj).getConnectionType()));
	        }
	
	        return flag;
	    }
	
	    public int hashCode() {
	        int prime = 31;
	        int result = 1;
	        // Computes 31 × (31 + hash of type) + hash of port, using 0 for a null field.
	        result = prime * result + ((connectionType == null) ? 0 : connectionType.GetHashCode());
	        result = prime * result + ((port == null) ? 0 : port.GetHashCode());
	        return result;
	    }
	}
}

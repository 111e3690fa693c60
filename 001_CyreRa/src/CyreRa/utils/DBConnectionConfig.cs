using System;

namespace CyreRa
{
    public class DBConnectionConfig
    {
        private String connUrl = "";
        private String driver = "";

        public String getConnUrl()
        {
            return connUrl;
        }

        public void setConnUrl(String connUrl)
        {
            this.connUrl = connUrl;
        }

        public String getDriver()
        {
            return driver;
        }

        public void setDriver(String driver)
        {
            this.driver = driver;
        }

        public String toString()
        {
            return "DBConnectionConfig [connUrl=" + connUrl + ", driver=" + driver + "]";
        }
    }
}

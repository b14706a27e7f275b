/*
 * Holds a login name, an alias, a server IP and a port for one server connection. Values come from
 * the four-argument constructor, from the Get/Set method pairs, or from the ServerIP and
 * ServerPort properties; nothing is validated on the way in.
 */
namespace ServerSettings
{
    sealed class ServerEndpoint
    {
        /// <summary>
        /// 登录名。
        /// </summary>
        private string name;

        /// <summary>
        /// Read and written only through GetAlias and SetAlias.
        /// </summary>
        private string alias;

        /// <summary>
        /// 服务器地址。
        /// </summary>
        private string serverIP;

        /// <summary>
        /// 服务器端口。
        /// </summary>
        private int serverPort;

        /// <summary>
        /// Leaves the name, alias and IP null and the port 0 until set.
        /// </summary>
        public ServerEndpoint()
        {
        }

        /// <summary>
        /// Stores the values as given; the port is not range-checked and null strings are accepted.
        /// </summary>
        public ServerEndpoint(string name, string alias, string serverIP, int serverPort)
        {
            this.name = name;
            this.alias = alias;
            this.serverIP = serverIP;
            this.serverPort = serverPort;
        }

        #region

        public string GetName()
        {
            return this.name;
        }

        public void SetName(string value)
        {
            this.name = value;
        }

        public string GetAlias()
        {
            return this.alias;
        }

        public void SetAlias(string value)
        {
            this.alias = value;
        }

        /// <summary>
        /// Plain wrapper over serverIP; any string, including null, is stored.
        /// </summary>
        public string ServerIP
        {
            get
            {
                return this.serverIP;
            }
            set
            {
                this.serverIP = value;
            }
        }

        public int ServerPort
        {
            get
            {
                return this.serverPort;
            }
            set
            {
                this.serverPort = value;
            }
        }
        #endregion
    }
}

// Stand-in for ESPlus (served by no registry): a handler of custom information made of several
// IIntegratedCustomizeHandler, each taking the types its CanHandle accepts; the engine hands
// everything to the one handler given at logon, so this one passes each type on.
using System.Collections.Generic;
using ESFramework;

namespace ESPlus.Application.CustomizeInfo
{
    public class CombinedCustomizeHandler : IIntegratedCustomizeHandler
    {
        private readonly List<IIntegratedCustomizeHandler> handlers;

        public CombinedCustomizeHandler(params IIntegratedCustomizeHandler[] handlers)
        {
            this.handlers = new List<IIntegratedCustomizeHandler>(handlers);
        }

        private IIntegratedCustomizeHandler Find(int informationType)
        {
            return this.handlers.Find(h => h.CanHandle(informationType));
        }

        public bool CanHandle(int informationType)
        {
            return this.Find(informationType) != null;
        }

        public void HandleInformation(string sourceUserID, ClientType clientType, int informationType, byte[] info)
        {
            IIntegratedCustomizeHandler handler = this.Find(informationType);
            if (handler != null)
            {
                handler.HandleInformation(sourceUserID, clientType, informationType, info);
            }
        }

        public byte[] HandleQuery(string sourceUserID, ClientType clientType, int informationType, byte[] info)
        {
            IIntegratedCustomizeHandler handler = this.Find(informationType);
            return handler == null ? null : handler.HandleQuery(sourceUserID, clientType, informationType, info);
        }
    }
}

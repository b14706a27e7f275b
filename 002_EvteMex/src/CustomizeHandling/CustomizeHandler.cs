/*
 * Integrated handler for custom information and queries arriving from the server, marked in its
 * own summary as a sample. CanHandle decides routing by asking EvteMex.BusinessInfoTypes whether
 * it defines the type; HandleInformation takes no action on the data, and HandleQuery answers with
 * null.
 */
namespace CustomizeHandling
{
    using System;
    using System.Linq;

    using ESPlus.Application.CustomizeInfo;
    using EvteMex;

    /// <summary>
    /// 提供对自定义信息/查询的处理器，仅作为示例存在。请使用专门用于处理自定义信息、查询的模块作为处理器。
    /// </summary>
    internal class CustomizeHandler : ESPlus.Application.CustomizeInfo.IIntegratedCustomizeHandler
    {
      
     #region ICustomizeInformationHandler 成员

        /// <summary>
        /// Only types that EvteMex.BusinessInfoTypes.Contains accepts are routed to this handler.
        /// </summary>
        public bool CanHandle(int informationType)
        {
            return EvteMex.BusinessInfoTypes.Contains(informationType);
        }

        /// <summary>
        /// 处理服务器发来的自定义信息。
        /// </summary>
        public void HandleInformation(string sourceUserID, ESFramework.ClientType clientType, int informationType, byte[] info)
        {
          
        }

        #endregion

        #region ICustomizeQueryHandler 成员

     

        /// <summary>
        /// 处理服务器上来的查询。
        /// </summary>
        public byte[] HandleQuery(string sourceUserID, ESFramework.ClientType clientType, int informationType, byte[] info)
        {
            return null;
        }

        #endregion
    }
}

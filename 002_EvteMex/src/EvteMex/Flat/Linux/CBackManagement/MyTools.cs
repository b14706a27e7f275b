/*
 * Checks whether a sibling organization under one parent already uses a proposed name by scanning
 * every organization from the chat context's organization manager.
 */
using Client2;
using EvteMex.Flat.Linux.CBackManagement;
using System;
using System.Collections.Generic;

namespace EvteMex.Flat.Linux.CBackManagement
{
    public static class MyTools
    {
        //检查同一节点下是否存在同名机构
        public static Boolean CheckSameName(String parentOrgID,String newName)
        {
            List<CydebexOrganization> organizationList = AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetItems();
            foreach (CydebexOrganization org in organizationList)
            {
                // Both tests use string ==, so matching is exact and case-sensitive, and null
                // equals only null.
                if (org.ParentID == parentOrgID)
                {
                    if (newName == org.Name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

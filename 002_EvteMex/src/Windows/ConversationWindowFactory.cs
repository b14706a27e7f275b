/*
 * Builds windows for a factory base specialized to the Cydebex user, group and organization types;
 * only content windows are created, and every other kind returns null.
 */
using System.Collections.Generic;

namespace Windows
{
    class ConversationWindowFactory : Foundation.WindowFactoryBase<EvteMex.CydebexUser, EvteMex.CydebexGroup, EvteMex.CydebexOrganization>
    {
        public ConversationWindowFactory(Contracts.IFactoryContext<EvteMex.CydebexUser, EvteMex.CydebexGroup, EvteMex.CydebexOrganization> context) : base(context) { }
        
        /// <summary>
        /// Returning null here and in the group, empty, multi-select and settings overrides means
        /// this factory produces no window for those kinds.
        /// </summary>
        protected override CPF.Controls.Window CreateUserWindow(string id) => null;
        protected override CPF.Controls.Window CreateGroupWindow(string id) => null;
        protected override CPF.Controls.Window CreateEmptyWindow() => null;

        protected override CPF.Controls.Window CreateContentWindow(string id)
        {
            // Each call builds a new content view for the given id; nothing is cached or reused
            // here.
            var form = new Views.ContentWindow(id);
            return form;
        }

        protected override CPF.Controls.Window CreateMultiSelectWindow(string first, string second, List<string> items) => null;
        protected override CPF.Controls.Window CreateSettingsWindow(string id) => null;
    }
}

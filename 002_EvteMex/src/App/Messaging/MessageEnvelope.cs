/*
 * A ContentItem that carries a message body string, stored through SetBody in the constructor with
 * no null or content checks.
 */
using CPF;
using CPF.Drawing;
using CPF.Controls;
using CPF.Threading;
using CPF.Styling;
using ChatContent;

namespace App.Messaging
{
    internal class MessageEnvelope : ContentItem
    {
        internal MessageEnvelope(string body)
        {
            SetBody(body);
        }

        /// <summary>
        /// Returns a constant true that does not depend on the body.
        /// </summary>
        public bool IsEncrypted()
        {
            return true;
        }

        internal string GetBody() => body;

        internal void SetBody(string value) => body = value;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string body;
    }
}

/*
 * Groups a list of message texts under one MessageType.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConnectionMessage
    {
        public ConnectionMessage()
        {
        }

        public MessageType MessageType { get; set; }

        public List<string> Messages { get; set; }
    }
}

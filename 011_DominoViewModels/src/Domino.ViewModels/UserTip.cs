/*
 * A tip shown to a user, placed in a tree by id, root and parent ids and depth, and optionally
 * tied to a menu, tab and subject; TimeCreated satisfies ITimeCreated.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System;

namespace Domino.ViewModels
{
    public class UserTip : ITimeCreated
    {
        public string Id { get; set; }
        public string RootId { get; set; }
        public string ParentId { get; set; }
        public Menu? Menu { get; set; }
        public ControllerName? Tab { get; set; }
        public Subject? Subject { get; set; }

        public int Depth { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime TimeCreated { get; set; }
    }
}

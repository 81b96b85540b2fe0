/*
 * Select item with a Value of any type plus a timestamp.
 */
using System;

namespace Domino.ViewModels
{
    public class TimedSelectItem<T> : CommonSelectItem<T>
    {
        public DateTime DateTime { get; set; }
    }
}

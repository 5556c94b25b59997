/*
 * Holds the fields that most view models share: an integer id, an optional row key, creator and
 * changer names, creation and change times, and a Deleted flag.
 */
using System;

namespace VelneTia.ViewModels
{
    public class BaseViewModel
    {
        public int Id { get; set; }
        public Guid? RowKey { get; set; }
        public string UserCreated { get; set; }
        public string UserChanged { get; set; }
        public DateTime? DateTimeChanged { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public bool Deleted { get; set; }
    }
}

/*
 * Describes one scheduler entry with start and end times, a title and a description, optionally
 * linked to a course assignment.
 */
using MELLETIX.Server.Models.melletix;
using System.Runtime.CompilerServices;

namespace MELLETIX.Server.Models
{
    public class SchedulerItem
    {
        public DateTime start { get; set; }
        public DateTime end { get; set; }
        public string title {  get; set; }
        public string description { get; set; }
        public CourseAssignment? assignment { get; set; }
    }
}

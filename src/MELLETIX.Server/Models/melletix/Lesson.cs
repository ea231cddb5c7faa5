/*
 * Holds a named lesson of a course within a tenant, with an integer index and its modules. Unlike
 * the other entities in this set, it carries no table, key or column attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MELLETIX.Server.Models.melletix
{
    
    public partial class Lesson
    {
        public int id { get; set; }
        public DateTime created { get; set; }
        public DateTime modified { get; set; }
        public string created_by { get; set; }
        public string modified_by { get; set; }
        public string name { get; set; }
        public string? intro { get; set; }
        /// <summary>
        /// tenant_id and course_id are plain int, so a Lesson always has both values, unlike the
        /// nullable keys elsewhere.
        /// </summary>
        public int tenant_id { get; set; }
        public int course_id { get; set; }
        public int index { get; set; }
        public Tenant Tenant { get; set; }
        public Course Course { get; set; }
        public ICollection<CourseModule> Modules {get;set;}
        public Boolean active { get; set; } = true;
    }
}

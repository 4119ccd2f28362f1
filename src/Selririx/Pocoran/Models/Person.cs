/*
 * Plain record of a person's name, age, weight, married flag, birthday, friend list and color, all
 * kept as public auto-properties.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Selririx.Pocoran.Models
{
    public class Person
    {
        public string name { get; set; }
        public int age { get; set; }
        public float weight { get; set; }
        public bool married { get; set; }
        public DateTime birthday { get; set; }
        public List<Person> friends { get; set; }
        public string color { get; set; }
    }
}

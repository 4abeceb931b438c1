/*
 * Plain data holder pairing an integer id with a name and a rate held as text.
 */
using System;

namespace velbeVo.Entities
{
    public class ApartmentTypes
    {
        public Int32 Id { get; set; }

        public string Rate { get; set; }

        public string Name { get; set; }
    }
}

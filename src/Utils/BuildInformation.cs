/*
 * Assembly-level attribute carrying a brand, a branch and a revision string, set once through the
 * constructor and read through get-only properties.
 */
using System;

namespace NORBETRA.Configurator.Utils
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class BuildInformation : Attribute
    {
        public string Brand { get; }

        public string Branch { get; }

        public string Revision { get; }

        public BuildInformation(string brand, string branch, string revision)
        {
            Brand = brand;
            Branch = branch;
            Revision = revision;
        }
    }
}

/*
 * Common record for directory objects: a name stored lower-cased, domain, distinguished name,
 * change time, current SID and SID history. SidsAll joins the SID and its history into one
 * sequence.
 */
using System;
using System.Collections.Generic;

namespace Lanletec.Core.Interchange.AD
{
    public class AdObjectBase
    {
        private string _name;

        public AdObjectBase()
        {
            SidHistory = new List<String>();
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The value must not be null, since ToLower is called on it; Name never returns
                // upper-case letters.
                _name = value.ToLower();
            }
        }

        public string Domain { get; set; }
        public String DistinguishedName { get; set; }
        public String Sid { get; set; }
        public IEnumerable<String> SidHistory { get; set; }

        public DateTime WhenChanged { get; set; }

        /// <summary>
        /// Builds a new list on each read, with Sid first and then SidHistory in order: Sid 'A'
        /// with history 'B','C' gives 'A','B','C'. A null Sid is still added.
        /// </summary>
        public IEnumerable<String> SidsAll
        {
            get
            {
                var sids = new List<String> { 
                    Sid 
                };
                sids.AddRange(SidHistory);

                return sids;
            }
        }
    }
}

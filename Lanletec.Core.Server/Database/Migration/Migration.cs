/*
 * One schema upgrade: its SQL steps and the version they reach.
 */
using System;
using System.Collections;

namespace Lanletec.Core.Server.Database.Migration
{
    public class Migration
    {
        public Version Version { get; set; }

        public IList Steps { get; set; }
    }
}

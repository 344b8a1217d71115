/*
 * Record of one file or folder access, with its access mask, old and new security descriptor
 * strings and a success flag. Rights maps each known mask bit to a display label.
 * AccessMaskToString turns a mask into a comma-joined list of distinct labels. StringToAccessMask
 * goes the other way, OR-ing the bits of every label that contains the given text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanletec.Core.Interchange.Events
{
    public class ObjectAccessEvent : EventBase
    {
        public ObjectTypes Type { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }
        public string Server { get; set; }
        public int AccessMask { get; set; }
        public string OldSd { get; set; }
        public string NewSd { get; set; }
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// Computed on each read from AccessMask, so it follows later changes to the mask.
        /// </summary>
        public string Accesses
        {
            get 
            {
                return AccessMaskToString(AccessMask);
            }
        }

        /// <summary>
        /// Built anew on each read, so changes to a returned list do not reach later reads. Several
        /// labels cover more than one bit (MODIFY covers 2 and 4), so one label maps back to all of
        /// its bits.
        /// </summary>
        public static IList<KeyValuePair<string, int>> Rights 
        { 
            get
            {
                return new List<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("READ", 1),                       // 0x0001 1 FILE_READ_DATA or FILE_LIST_DIRECTORY
                    new KeyValuePair<string, int>("MODIFY", 2),                     // 0x0002 2 FILE_WRITE_DATA or FILE_ADD_FILE
                    new KeyValuePair<string, int>("MODIFY", 4),                     // 0x0004 4 FILE_APPEND_DATA or FILE_ADD_SUBDIRECTORY or FILE_CREATE_PIPE_INSTANCE
                    new KeyValuePair<string, int>("READ ATTRIBUTES", 8),            // 0x0008 8 FILE_READ_EA or FILE_READ_PROPERTIES
                    new KeyValuePair<string, int>("MODIFY ATTRIBUTES", 16),         // 0x0010 16 FILE_WRITE_EA or FILE_WRITE_PROPERTIES
                    new KeyValuePair<string, int>("EXECUTE", 32),                   // 0x0020 32 FILE_EXECUTE or FILE_TRAVERSE
                    new KeyValuePair<string, int>("DELETE", 64),                    // 0x0040 64 FILE_DELETE_CHILD or FILE_DELETE_BOOT_OPTS
                    new KeyValuePair<string, int>("READ ATTRIBUTES", 128),          // 0x0080 128 FILE_READ_ATTRIBUTES
                    new KeyValuePair<string, int>("MODIFY ATTRIBUTES", 256),        // 0x0100 256 FILE_WRITE_ATTRIBUTES
                    new KeyValuePair<string, int>("DELETE", 65536),                 // 0x010000 65536 DELETE
                    new KeyValuePair<string, int>("READ PERMISSIONS", 131072),      // 0x020000 131072 READ_CONTROL
                    new KeyValuePair<string, int>("MODIFY PERMISSIONS", 262144),    // 0x040000 262144 WRITE_DAC
                    new KeyValuePair<string, int>("CHANGE OWNER", 524288),          // 0x080000 524288 WRITE_OWNER
                    new KeyValuePair<string, int>("SYNCHRONIZE", 1048576), // 0x100000 1048576 SYNCHRONIZE
                };
            }
        }

		/// <summary>
		/// The input is upper-cased and matched as a substring of each label. 'modify' matches
		/// MODIFY, MODIFY ATTRIBUTES and MODIFY PERMISSIONS, giving 2|4|16|256|262144 = 262422.
		/// Text that matches no label returns 0, and the argument must not be null.
		/// </summary>
		public static int StringToAccessMask(string accessMask)
		{
			var accessMaskInt = 0;
			accessMask = accessMask.ToUpper();

			foreach (var right in Rights)
			{
				if (right.Key.Contains(accessMask))
				{
					accessMaskInt |= right.Value;
				}
			}

			return accessMaskInt;
		}

        /// <summary>
        /// The HashSet drops repeated labels: mask 6 sets bits 2 and 4, both MODIFY, and yields
        /// 'MODIFY'. Mask 0, or a mask with only bits missing from Rights, yields an empty string.
        /// </summary>
        public static string AccessMaskToString(int accessMask)
        {
            var rights = new HashSet<string>();

            foreach(var right in Rights)
            {
                if ((right.Value & accessMask) != 0)
                {
                    rights.Add(right.Key);
                }
            }

            if (rights.Count == 0)
            {
                return string.Empty;
            }

            // Labels are joined with commas and no spaces. The empty check above is needed because
            // Aggregate without a seed throws on an empty sequence.
            return rights.Aggregate((i, j) => i + "," + j);
        }
    }
}

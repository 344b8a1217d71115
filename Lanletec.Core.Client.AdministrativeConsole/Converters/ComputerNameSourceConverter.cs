/*
 * Identity converter built on BaseValueConverter: a binding that uses it gets the bound object
 * itself, with no type check, copy or null handling.
 */
using System;
using Lanletec.Core.Client.AdministrativeConsole.Controls.Misc;
using Lanletec.Core.Client.AdministrativeConsole.DesignData;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters{
    public class ComputerNameSourceConverter: BaseValueConverter
    {
        /// <summary>
        /// Passes the value through unchanged in both directions.
        /// </summary>
        public override object Convert(object value){

            return value;
        }

        /// <summary>
        /// Null or any other type comes back exactly as given, mirroring Convert.
        /// </summary>
        public override object ConvertBack(object value){

            return value;
        }
    }
}

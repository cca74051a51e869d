using System.Collections.Generic;

namespace Privemex.Framework
{
    public class ReportRecord
    {
        /// <summary>
        /// Fields of the record
        /// </summary>
        public List<TemplateInTextClass2> Fields { get; set; }

        /// <summary>
        /// Index of the report record
        /// </summary>
        public int Index { get; set; }
    }

}

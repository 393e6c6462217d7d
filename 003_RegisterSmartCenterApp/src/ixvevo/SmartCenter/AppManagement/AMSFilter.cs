/*
 * Holds four filter strings for language, country, language plus country, and memory, which
 * AppManagementSetting keeps as separate include and exclude sets; an unset value stays null and
 * XmlSerializer leaves it out.
 */
using System;

namespace ixvevo.SmartCenter.AppManagement
{
    [Serializable()]
    public class AMSFilter
    {
        /// <summary>
        /// Get or set the language filter of applaction.
        /// </summary>
        public string FilterLG { get; set; }

        /// <summary>
        /// Get or set the country filter of applaction.
        /// </summary>
        public string FilterCtry { get; set; }

        /// <summary>
        /// Get or set the language + country filter of applaction.
        /// </summary>
        public string FilterLGCtry { get; set; }

        /// <summary>
        /// Get or set the memory filter of applaction.
        /// </summary>
        public string FilterMemory{ get; set; }
    }
}

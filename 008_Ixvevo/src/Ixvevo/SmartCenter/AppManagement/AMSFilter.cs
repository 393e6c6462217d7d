/*
 * Holds four string filter values for language, country, their combination and memory;
 * Serializable lets runtime serializers store it, and nothing here checks the values.
 */
using System;

namespace ixvevo.SmartCenter.AmsConfig
{
    [Serializable]
    //A class to help list apps applicable to selected Country, Memory, and Language
    public class AMSFilter
    {
        /// <summary>
        /// Language selected
        /// </summary>
        public string FilterLG { get; set; }

        /// <summary>
        /// Country selected
        /// </summary>
        public string FilterCtry { get; set; }

        /// <summary>
        /// Language and Country combination selected
        /// </summary>
        public string FilterLGCtry { get; set; }

        /// <summary>
        /// Memory selected
        /// </summary>
        public string FilterMemory { get; set; }
    }
}

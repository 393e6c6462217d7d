/*
 * Wraps a Dictionary so that XmlSerializer can save it. The indexer and HashTable hold the live
 * data, while Entries turns it into an array of Entry elements with Key and Value attributes, and
 * back again.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ixvevo.SmartCenter.AmsConfig
{
	// Implement a seralizable Dictionary
	[Serializable]
	public class SerializableDictionary<TKey, TValue>
	{
        public TKey Name;
        public TValue Value;

		[XmlIgnore]
        public Dictionary<TKey, TValue> HashTable = new Dictionary<TKey, TValue>();

	    /// <summary>
		/// When used as an object this is the value of that
		/// object/key instance.
		/// </summary>
        public TValue this[TKey key]
		{
			// Reading a missing key throws KeyNotFoundException, so callers check
			// HashTable.ContainsKey first.
			get { return HashTable[key]; }
			set { HashTable[key] = value; }
		}

		/// <summary>
		/// Persist the Hashtable.
		/// </summary>
		[XmlArrayItem("Entry")]
        public DictionaryKeyPair[] Entries
		{
			get
			{
                // Built fresh on each read, so changes to the returned array never reach
                // HashTable.
                DictionaryKeyPair[] retVal = new DictionaryKeyPair[this.HashTable.Count];
				int counter = 0;
                foreach (KeyValuePair<TKey, TValue> entry in this.HashTable)
				{
                    retVal[counter++] = new DictionaryKeyPair(entry.Key, entry.Value);
				}

				return retVal;
			}
			set 
			{ 
                // Adds to whatever HashTable already holds; a duplicate key, whether in the file
                // or already present, makes Dictionary.Add throw.
                foreach (DictionaryKeyPair entry in value)
				{
					this.HashTable.Add( entry.Key, entry.Value );

				}
			}
		}

        public SerializableDictionary()
        {
        }

        [Serializable]
        public class DictionaryKeyPair
        {
            public DictionaryKeyPair()
            {
            }

            public DictionaryKeyPair(TKey key, TValue value)
            {
                Key = key;
                Value = value;
            }

            [XmlAttribute()]
            public TKey Key { set; get; }
            [XmlAttribute()]
            public TValue Value { set; get; }
        }
	}
}

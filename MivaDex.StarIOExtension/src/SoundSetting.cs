/*
 * Holds melody-speaker parameters and records, in assignment order, a key for each property whose
 * setter has run. This lets command builders tell an explicit value from a default. Builders call
 * HasKey to choose a branch and ExcludeKeys to find keys they do not accept. Assigning a property
 * again keeps its single key, and assigning a default value still marks the property as set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivaDex.StarIOExtension
{
	public class SoundSetting
    {
        /// <summary>
        /// These sentinels are meant to be assigned to Volume. They are negative, so they lie
        /// outside the 0 to 15 range the extended builder checks after conversion.
        /// </summary>
        public static readonly int VolumeOff = -2;
        public static readonly int VolumeMin = -3;
        public static readonly int VolumeMax = -4;

        private MelodySpeakerSoundStorageArea _SoundStorageArea;
        private int _SoundNumber;
        /// <summary>
        /// Count starts at 1 without recording a key, so an untouched setting passes the basic
        /// builder's 1 to 65535 check.
        /// </summary>
        private int _Count = 1;
        private int _Delay;
        private int _Interval;
        private int _Volume;

        /// <summary>
        /// Keys are kept in first-assignment order, and AddKey never stores one twice.
        /// </summary>
        private List<string> _attributes = new List<string>();
        private List<string> attributes
        {
            get
            {
                return this._attributes;
            }

            set
            {
                this._attributes = value;
            }
        }

        public MelodySpeakerSoundStorageArea SoundStorageArea
        { 
            get
            {
                return this._SoundStorageArea;
            }

            set
            {
                this._SoundStorageArea = value;
                // Each setter records its key even when the new value equals the old one.
                AddKey(ResourceStrings.Lookup(14046));
            }
        }

        public int SoundNumber
        {
            get
            {
                return this._SoundNumber;
            }

            set
            {
                this._SoundNumber = value;
                AddKey(ResourceStrings.Lookup(14029));
            }
        }

        public int Volume
        {
            get
            {
                return this._Volume;
            }

            set
            {
                this._Volume = value;
                AddKey(ResourceStrings.Lookup(14073));
            }
        }

        public int Count
        {
            get
            {
                return this._Count;
            }

            set
            {
                this._Count = value;
                AddKey(ResourceStrings.Lookup(14066));
            }
        }

        public int Delay
        {
            get
            {
                return this._Delay;
            }

            set
            {
                this._Delay = value;
                AddKey(ResourceStrings.Lookup(14068));
            }
        }

        public int Interval
        {
            get
            {
                return this._Interval;
            }

            set
            {
                this._Interval = value;
                AddKey(ResourceStrings.Lookup(14062));
            }
        }

        public SoundSetting()
        {
        }

        private void AddKey(string p)
        {
            if (!this.attributes.Contains(p))
            {
                this.attributes.Add(p);
            }
        }

        internal bool HasKey(string p)
        {
            return this.attributes.Contains(p);
        }

        internal string[] GetChangedKeys()
        {
            return this.attributes.ToArray();
        }

        internal string[] ExcludeKey(string p)
        {
            return this.ExcludeKeys(new string[] { p });
        }

        /// <summary>
        /// Returns the recorded keys not found in p, in recorded order; for example, recorded area
        /// and volume minus area and number leaves only volume.
        /// </summary>
        internal string[] ExcludeKeys(string[] p)
        {
            var except = new List<string>(p);
            var result = new List<string>();
            foreach(var attr in attributes)
            {
                if(except.Contains(attr)) continue;
                result.Add(attr);
            }
            return result.ToArray();
        }
    }
}

/*
 * Defines the filter that StatFilterController applies: a time window plus four level flags for
 * each analyzer type. GenUtils lists enum values for the constructor, and LevelEntity compares
 * flag sets by value. StatFilterEntity maps each AnalyzerType to a LevelEntity whose flags start
 * all false.
 */
using System;
using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Statistics {
    public static class GenUtils {
        public static T[] GetEnumValues<T>() {
            // A non-enum type argument yields an empty array.
            if (!typeof(T).IsEnum) {
                return new T[0];
            }
            return (T[]) Enum.GetValues(typeof (T));
        }
    }

    public struct LevelEntity {
        public bool Level0 { get; set; }
        public bool Level1 { get; set; }
        public bool Level2 { get; set; }
        public bool Level3 { get; set; }

        public override int GetHashCode() {
            // The XOR only reflects whether an odd number of flags are set, so (true, true, false,
            // false) hashes like all false, while Equals still tells them apart.
            return Level0.GetHashCode() ^ Level1.GetHashCode() ^ Level2.GetHashCode() ^ Level3.GetHashCode();
        }

        public override bool Equals(Object obj) {
            if (obj == null || obj.GetType() != typeof (LevelEntity)) {
                return false;
            }
            return Equals((LevelEntity) obj);
        }

        public bool Equals(LevelEntity eLevel) {
            return Level0 == eLevel.Level0 && Level1 == eLevel.Level1 && Level2 == eLevel.Level2 &&
                   Level3 == eLevel.Level3;
        }

        public static bool operator ==(LevelEntity eLevel1, LevelEntity eLevel2) {
            return eLevel1.Equals(eLevel2);
        }

        public static bool operator !=(LevelEntity eLevel1, LevelEntity eLevel2) {
            return !eLevel1.Equals(eLevel2);
        }
    }

    public sealed class StatFilterEntity {
        private readonly IDictionary<AnalyzerType, LevelEntity> _filterMap =
            new Dictionary<AnalyzerType, LevelEntity>();

        private readonly DateTime _minStamp;
        private readonly DateTime _maxStamp;

        public
            StatFilterEntity(DateTime minStamp, DateTime maxStamp)
        {
            _minStamp = minStamp;
            _maxStamp = maxStamp;
            // Seeding every enum value lets the indexer find each defined type. An untouched type
            // has all flags off, so Filter drops that type's groups.
            foreach (AnalyzerType aType in GenUtils.GetEnumValues<AnalyzerType>()) {
                _filterMap[aType] = new LevelEntity();
            }
        }

        /// <summary>
        /// LevelEntity is a struct, so the getter returns a copy. To change a flag, assign a whole
        /// LevelEntity back through the setter.
        /// </summary>
        public LevelEntity this[AnalyzerType analyzerType] {
            get { return _filterMap[analyzerType]; }
            set { _filterMap[analyzerType] = value; }
        }

        public DateTime MinStamp {
            get { return _minStamp; }
        }

        public DateTime MaxStamp {
            get { return _maxStamp; }
        }
    }
}

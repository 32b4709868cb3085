/*
 * Three immutable, record-shaped types hold what is saved about datasets: descriptive info for a
 * dataset, one entry per snapshot, and the dataset's folder and file layout. Values enter only
 * through the constructors, and the properties simply read the fields back, so an instance never
 * changes after it is built. Each type compares and hashes by content, field by field, so two
 * separately loaded copies with the same values are equal and land in the same hash bucket. Flags
 * marked JsonIgnore are computed on demand and are not written by Newtonsoft.Json; callers can use
 * them after deserializing to spot records with absent required values.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace Da
{
  public static partial class DatasetManagement
  {
    public static partial class Persistence
    {
      /// <summary>
      /// Describes one dataset: its identity, name, text encoding code page, first and last load
      /// times, and two version triples. Every field is nullable or a reference so that a partly
      /// filled saved record still deserializes, and IsMissingRequiredData then reports whether it
      /// is usable.
      /// </summary>
      [Serializable]
      [CompilationMapping(SourceConstructFlags.ObjectType)]
      public sealed class SerializedDatasetInfo : IEquatable<SerializedDatasetInfo>, IStructuralEquatable
      {
        /// <summary>
        /// Backing fields are internal and hidden from the debugger; the public lower-case
        /// properties are the only read path, and no member of the type writes these fields after
        /// construction.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid? _id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int? _encodingCodePage;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime? _firstLoad;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime? _lastLoad;
        /// <summary>
        /// Three-integer version triples; equality and hashing treat them by content, so (1, 2, 3)
        /// equals another separately built (1, 2, 3).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Tuple<int, int, int> _createdVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Tuple<int, int, int> _migratedVersion;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid? id
        {
          [DebuggerNonUserCode]
          get
          {
            return _id;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string name
        {
          [DebuggerNonUserCode]
          get
          {
            return _name;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int? encodingCodePage
        {
          [DebuggerNonUserCode]
          get
          {
            return _encodingCodePage;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public DateTime? firstLoad
        {
          [DebuggerNonUserCode]
          get
          {
            return _firstLoad;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public DateTime? lastLoad
        {
          [DebuggerNonUserCode]
          get
          {
            return _lastLoad;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public Tuple<int, int, int> createdVersion
        {
          [DebuggerNonUserCode]
          get
          {
            return _createdVersion;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public Tuple<int, int, int> migratedVersion
        {
          [DebuggerNonUserCode]
          get
          {
            return _migratedVersion;
          }
        }
        /// <summary>
        /// Sets all seven fields with no checks, so null or absent values are kept as given.
        /// DynamicDependency keeps the fields and properties from being trimmed away, because
        /// serializers reach them through reflection rather than direct calls.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SerializedDatasetInfo))]
        public SerializedDatasetInfo(Guid? id, string name, int? encodingCodePage, DateTime? firstLoad, DateTime? lastLoad, Tuple<int, int, int> createdVersion, Tuple<int, int, int> migratedVersion)
        {
          _id = id;
          _name = name;
          _encodingCodePage = encodingCodePage;
          _firstLoad = firstLoad;
          _lastLoad = lastLoad;
          _createdVersion = createdVersion;
          _migratedVersion = migratedVersion;
        }
        /// <summary>
        /// The "%+A" format prints the record structurally with field names, which is useful in
        /// logs and the debugger; the output is not meant to be parsed back.
        /// </summary>
        public override string ToString()
        {
          return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SerializedDatasetInfo, string>>(new PrintfFormat<FSharpFunc<SerializedDatasetInfo, string>, Unit, string, string, SerializedDatasetInfo>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Hashing is handed to Persistence.hashSerializedDatasetInfo with the given comparer, so
        /// it has to stay consistent with the comparer-based Equals below: any field added to
        /// equality must also be hashed there.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
          if (this != null) return Persistence.hashSerializedDatasetInfo(comp, this, null);
          else return 0;
        }
        /// <summary>
        /// Using GenericEqualityComparer makes the default hash follow the same structural rules as
        /// the comparer-based overloads, so dictionary keys and hash sets behave the same either
        /// way.
        /// </summary>
        public sealed override int GetHashCode()
        {
          return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Fields are compared in declaration order and the method stops at the first mismatch; a
        /// null obj gives false.
        /// </summary>
        public bool Equals(SerializedDatasetInfo obj, IEqualityComparer comp)
        {
          if (this != null)
          {
            if (obj != null)
            {
              // Nullable values compare equal when both are absent, or when both are present with
              // equal values.
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _id, obj._id))
              {
                // string.Equals is ordinal and case-sensitive, and two null names count as equal.
                if (string.Equals(_name, obj._name))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _encodingCodePage, obj._encodingCodePage))
                  {
                    // After firstLoad matches, the remaining fields (lastLoad and the two version
                    // triples) are compared by Persistence.EqualsRemainingInfoFields with the same
                    // comparer.
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _firstLoad, obj._firstLoad) && Persistence.EqualsRemainingInfoFields(this, obj, comp, null);
                  }
                  else return false;
                }
                else return false;
              }
              else return false;
            }
            else return false;
          }
          return obj == (object)null;
        }
        /// <summary>
        /// Accepts any object; a null, or anything that is not a SerializedDatasetInfo, gives false
        /// instead of throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
          SerializedDatasetInfo serializedDatasetInfo = this;
          SerializedDatasetInfo serializedDatasetInfo1 = obj as SerializedDatasetInfo;
          if (serializedDatasetInfo1 != null)
            return serializedDatasetInfo.Equals(serializedDatasetInfo1, comp);
          return false;
        }
        /// <summary>
        /// Computed on every read from the current fields, never stored; JsonIgnore keeps it out of
        /// the saved JSON, so it cannot go stale in a file.
        /// </summary>
        [JsonIgnore]
        public bool IsMissingRequiredData
        {
          get
          {
            // True when any one of id, name, firstLoad or lastLoad is absent. The encoding code
            // page and both version triples are optional. For example, a record with an id, a name
            // and a firstLoad but no lastLoad reports true.
            return !_id.HasValue || _name == null || !_firstLoad.HasValue || !_lastLoad.HasValue;
          }
        }

        /// <summary>
        /// Compares all seven fields directly with ER equality instead of delegating the tail to a
        /// helper. Changes to the comparer-based overload above must be mirrored here so the two
        /// overloads agree.
        /// </summary>
        public bool Equals(SerializedDatasetInfo obj)
        {
          if (this != null)
          {
            if (obj != null)
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_id, obj._id))
              {
                if (string.Equals(_name, obj._name))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_encodingCodePage, obj._encodingCodePage))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_firstLoad, obj._firstLoad))
                    {
                      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_lastLoad, obj._lastLoad))
                      {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_createdVersion, obj._createdVersion))
                        {
                          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_migratedVersion, obj._migratedVersion);
                        }
                        else return false;
                      }
                      else return false;
                    }
                    else return false;
                  }
                  else return false;
                }
                else return false;
              }
              else return false;
            }
            else return false;
          }
          return obj == (object)null;
        }
        /// <summary>
        /// Routes through the strongly typed Equals, so object-based callers such as collections
        /// get the same field-by-field answer.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
          SerializedDatasetInfo serializedDatasetInfo = obj as SerializedDatasetInfo;
          if (serializedDatasetInfo != null)
            return Equals(serializedDatasetInfo);
          return false;
        }
      }

      /// <summary>
      /// One saved snapshot: project id and name, a data date, an active flag, and two optional
      /// timestamps. Equality and hashing cover all six fields.
      /// </summary>
      [Serializable]
      [CompilationMapping(SourceConstructFlags.ObjectType)]
      public sealed class SerializedSnapshot : IEquatable<SerializedSnapshot>, IStructuralEquatable
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _projectId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _projectName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime? _dataDate;
        /// <summary>
        /// Nullable so that a record with no stored flag can be told apart from one stored as
        /// false; IsMissingData treats absent as missing.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool? _isActive;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime? _lastSuccessfulLoadTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime? _rdaConversionTime;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string projectId
        {
          [DebuggerNonUserCode]
          get
          {
            return _projectId;
          }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string projectName
        {
          [DebuggerNonUserCode]
          get
          {
            return _projectName;
          }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public DateTime? dataDate
        {
          [DebuggerNonUserCode]
          get
          {
            return _dataDate;
          }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public bool? isActive
        {
          [DebuggerNonUserCode]
          get
          {
            return _isActive;
          }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public DateTime? lastSuccessfulLoadTime
        {
          [DebuggerNonUserCode]
          get
          {
            return _lastSuccessfulLoadTime;
          }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public DateTime? rdaConversionTime
        {
          [DebuggerNonUserCode]
          get
          {
            return _rdaConversionTime;
          }
        }

        /// <summary>
        /// Stores the six values as given, with no validation. The DynamicDependency attribute
        /// protects the members from trimming, as on the info type.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SerializedSnapshot))]
        public SerializedSnapshot(string projectId, string projectName, DateTime? dataDate, bool? isActive, DateTime? lastSuccessfulLoadTime, DateTime? rdaConversionTime)
        {
          _projectId = projectId;
          _projectName = projectName;
          _dataDate = dataDate;
          _isActive = isActive;
          _lastSuccessfulLoadTime = lastSuccessfulLoadTime;
          _rdaConversionTime = rdaConversionTime;
        }
        public override string ToString()
        {
          return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SerializedSnapshot, string>>(new PrintfFormat<FSharpFunc<SerializedSnapshot, string>, Unit, string, string, SerializedSnapshot>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Mixes the fields from last to first into a running value: each step adds the field hash
        /// to the previous value shifted left 6 plus shifted right 2, then adds the constant.
        /// Arithmetic wraps on overflow, which is harmless here.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
          if (this != null)
          {
            int num = 0;
            // With num starting at 0 the shifts contribute nothing, so if the rdaConversionTime
            // hash is 5, num becomes -1640531527 + 5 = -1640531522 before the next field is mixed
            // in.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _rdaConversionTime) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _lastSuccessfulLoadTime) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _isActive) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _dataDate) + ((num << 6) + (num >> 2)));
            int num2 = -1640531527;
            // Strings are hashed with string.GetHashCode, which matches the ordinal string.Equals
            // used for equality. A null name adds 0 but still goes through the mixing step, so
            // null and empty names usually hash differently.
            string s1 = _projectName;
            int num3;
            if ((object)s1 != null) num3 = s1.GetHashCode();
            else num3 = 0;
            num = num2 + (num3 + ((num << 6) + (num >> 2)));
            int num4 = -1640531527;
            string s2 = _projectId;
            int num5;
            if ((object)s2 != null) num5 = s2.GetHashCode();
            else num5 = 0;
            num = num4 + (num5 + ((num << 6) + (num >> 2)));
            // The order of mixing matters: swapping two fields' values produces a different hash,
            // while equal records always produce equal hashes because every field is folded in the
            // same order.
            return num;
          }
          else return 0;
        }
        /// <summary>
        /// Default hashing uses the structural generic comparer, matching how the comparer-based
        /// Equals treats the nullable fields.
        /// </summary>
        public sealed override int GetHashCode()
        {
          return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Checks the two strings ordinally first and then the four nullable values with the
        /// comparer, returning false at the first difference.
        /// </summary>
        public bool Equals(SerializedSnapshot obj, IEqualityComparer comp)
        {
          if (this != null)
          {
            if (obj != null)
            {
              if (string.Equals(_projectId, obj._projectId))
              {
                if (string.Equals(_projectName, obj._projectName))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _dataDate, obj._dataDate))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _isActive, obj._isActive))
                    {
                      if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _lastSuccessfulLoadTime, obj._lastSuccessfulLoadTime))
                      {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _rdaConversionTime, obj._rdaConversionTime);
                      }
                      else return false;
                    }
                    else return false;
                  }
                  else return false;
                }
                else return false;
              }
              else return false;
            }
            else return false;
          }
          return obj == (object)null;
        }
        /// <summary>
        /// A null argument or another type gives false; a matching type is compared with the
        /// caller's comparer.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
          SerializedSnapshot serializedSnapshot = obj as SerializedSnapshot;
          if (serializedSnapshot != null)
            return Equals(serializedSnapshot, comp);
          return false;
        }
        /// <summary>
        /// Derived on each read and excluded from JSON. It flags snapshots that lack identity or
        /// core data.
        /// </summary>
        [JsonIgnore]
        public bool IsMissingData
        {
          get
          {
            // Required: projectId, projectName, dataDate and isActive. The two timestamps may be
            // absent. A snapshot with isActive stored as false is not missing data; only an absent
            // flag is.
            return _projectId == null || _projectName == null || !_dataDate.HasValue || !_isActive.HasValue;
          }
        }
        /// <summary>
        /// Same order and short-circuiting as the comparer-based overload, but uses ER equality.
        /// Keep the field lists of both overloads identical.
        /// </summary>
        public bool Equals(SerializedSnapshot obj)
        {
          if (this != null)
          {
            if (obj != null)
            {
              if (string.Equals(_projectId, obj._projectId))
              {
                if (string.Equals(_projectName, obj._projectName))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_dataDate, obj._dataDate))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_isActive, obj._isActive))
                    {
                      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_lastSuccessfulLoadTime, obj._lastSuccessfulLoadTime))
                      {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_rdaConversionTime, obj._rdaConversionTime);
                      }
                      else return false;
                    }
                    else return false;
                  }
                  else return false;
                }
                else return false;
              }
              else return false;
            }
            else return false;
          }
          return obj == (object)null;
        }
        /// <summary>
        /// Non-snapshot or null arguments give false, so mixed-type collections compare safely.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
          SerializedSnapshot serializedSnapshot = obj as SerializedSnapshot;
          if (serializedSnapshot != null)
            return Equals(serializedSnapshot);
          return false;
        }
      }

      [Serializable]
      [CompilationMapping(SourceConstructFlags.ObjectType)]
      public sealed partial class SerializedDataset : IEquatable<SerializedDataset>, IStructuralEquatable
      {
        /// <summary>
        /// Dataset identity, nullable so that a saved record without one still loads.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid? _id;
        /// <summary>
        /// Arrays are compared and hashed by their contents, not by reference, so two separately
        /// deserialized arrays holding the same paths count as equal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string[] _rootFolders;
        /// <summary>
        /// Each entry pairs a string with the snapshots recorded under it; the snapshot array takes
        /// part in equality element by element.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal System.ValueTuple<string, SerializedSnapshot[]>[] _rootXerFiles;
        /// <summary>
        /// Like the root entries, but with an extra nullable flag between the string and the
        /// snapshots; entries differing only in that flag are not equal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal System.ValueTuple<string, bool?, SerializedSnapshot[]>[] _nestedXerFiles;
        /// <summary>
        /// A plain bool rather than a nullable, so a saved record always carries a value for it
        /// once built.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _alignActivities;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string[] _inactiveNestedFolders;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid? id
        {
          [DebuggerNonUserCode]
          get
          {
            return _id;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string[] rootFolders
        {
          [DebuggerNonUserCode]
          get
          {
            return _rootFolders;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public System.ValueTuple<string, SerializedSnapshot[]>[] rootXerFiles
        {
          [DebuggerNonUserCode]
          get
          {
            return _rootXerFiles;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public System.ValueTuple<string, bool?, SerializedSnapshot[]>[] nestedXerFiles
        {
          [DebuggerNonUserCode]
          get
          {
            return _nestedXerFiles;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public bool alignActivities
        {
          [DebuggerNonUserCode]
          get
          {
            return _alignActivities;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string[] inactiveNestedFolders
        {
          [DebuggerNonUserCode]
          get
          {
            return _inactiveNestedFolders;
          }
        }
        /// <summary>
        /// Keeps every array by reference and does not copy it, so a caller that changes an array
        /// after construction also changes this record's equality and hash.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SerializedDataset))]
        public SerializedDataset(Guid? id, string[] rootFolders, System.ValueTuple<string, SerializedSnapshot[]>[] rootXerFiles, System.ValueTuple<string, bool?, SerializedSnapshot[]>[] nestedXerFiles, bool alignActivities, string[] inactiveNestedFolders)
        {
          _id = id;
          _rootFolders = rootFolders;
          _rootXerFiles = rootXerFiles;
          _nestedXerFiles = nestedXerFiles;
          _alignActivities = alignActivities;
          _inactiveNestedFolders = inactiveNestedFolders;
        }
        public override string ToString()
        {
          return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SerializedDataset, string>>(new PrintfFormat<FSharpFunc<SerializedDataset, string>, Unit, string, string, SerializedDataset>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Uses the same mixing step as the snapshot type, folding fields from
        /// inactiveNestedFolders back to id. Array fields are hashed through the generic comparer,
        /// which looks at their contents.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
          if (this != null)
          {
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _inactiveNestedFolders) + ((num << 6) + (num >> 2)));
            // The bool adds 1 for true and 0 for false before mixing, so toggling alignActivities
            // changes the result.
            num = -1640531527 + ((_alignActivities ? 1 : 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _nestedXerFiles) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _rootXerFiles) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _rootFolders) + ((num << 6) + (num >> 2)));
            // id is mixed in last, so its hash has the most direct effect on the final value.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _id) + ((num << 6) + (num >> 2)));
            return num;
          }
          else return 0;
        }
        public sealed override int GetHashCode()
        {
          return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Compares id, then the three array fields by content, then the bool, then the inactive
        /// folder list, stopping at the first difference. Two null arrays count as equal; a null
        /// array and an empty one do not.
        /// </summary>
        public bool Equals(SerializedDataset obj, IEqualityComparer comp)
        {
          if (this != null)
          {
            if (obj != null)
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _id, obj._id))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _rootFolders, obj._rootFolders))
                {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _rootXerFiles, obj._rootXerFiles))
                  {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _nestedXerFiles, obj._nestedXerFiles))
                    {
                      // A plain bool compare is enough here; the comparer is only needed for the
                      // nullable and array fields.
                      if (_alignActivities == obj._alignActivities)
                      {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _inactiveNestedFolders, obj._inactiveNestedFolders);
                      }
                      else return false;
                    }
                    else return false;
                  }
                  else return false;
                }
                else return false;
              }
              else return false;
            }
            else return false;
          }
          return obj == (object)null;
        }
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Linq;

using torneTec.Common.Serialization;
using torneTec.ProjectExperimentInternalLib5;

namespace torneTec.Visualization.Layouter
{
  /// <summary>
  /// Manager to load and save unique layout ids.
  /// </summary>
  /// <remarks>
  /// @since 7.3
  /// </remarks>
  public class LayoutUniqueIDAgent : IDisposable
  {
    /// <summary>
    /// Singleton instance
    /// </summary>
    /// <remarks>
    /// @since 7.3
    /// </remarks>
    public static readonly LayoutUniqueIDAgent Instance = new LayoutUniqueIDAgent();

    /// <summary>
    /// This counter is static and is the next candidate ID. RemoveId can lower it, so candidates
    /// are checked again by CreateUniqueId.
    /// </summary>
    private static int uniqueId;
    /// <summary>
    /// Written by Save. Load reads versions 1, 2 and 3.
    /// </summary>
    private readonly int version = 3;
    private readonly string separatorString = "/";
    private readonly Dictionary<int, string> uniqueLayoutIDs = new Dictionary<int, string>();
    /// <summary>
    /// IDs freed by RemoveId are kept here so they are never handed out again. Only Clear empties
    /// this list; Dispose and Load keep it.
    /// </summary>
    private readonly List<int> usedUniqueIDs = new List<int>();
    private string invalidFileKey;
    private string sectionName = "UniqueIds";

    private LayoutUniqueIDAgent()
    {
    }

    /// <summary>
    /// Disposing layout unique id agent
    /// </summary>
    /// <remarks>
    /// @since 7.3
    /// </remarks>
    public void Dispose()
    {
      uniqueId = 0;
      this.uniqueLayoutIDs.Clear();
    }

    /// <summary>
    /// Clearing unique IDs
    /// </summary>
    /// <remarks>
    /// @since 7.3
    /// </remarks>
    internal void Clear()
    {
      uniqueId = 0;
      this.uniqueLayoutIDs.Clear();
      this.usedUniqueIDs.Clear();
    }

    /// <summary>
    /// Loading unique IDs from disc
    /// </summary>
    /// <remarks>
    /// @since 7.3
    /// </remarks>
    internal bool Load(IDSSerialize stream)
    {
      // The current map is discarded before reading, so a failed or unknown-version load leaves it
      // empty or partly filled.
      this.uniqueLayoutIDs.Clear();

      if (stream.OpenSection(ref this.sectionName) == 0)
      {
        try
        {
          // If the stream is not an IDSStreamInfo, the version stays -1, no case matches, and
          // nothing is loaded.
          int foundVersion = -1;
          IDSStreamInfo info = stream as IDSStreamInfo;
          if (info != null)
          {
            foundVersion = info.CurrentSectionVersion;
          }

          switch (foundVersion)
          {
            case 3:
              this.LoadVersion3(stream);
              break;

            case 2:
              this.LoadVersion2(stream);
              break;

            case 1:
              this.LoadVersion1(stream);
              break;
          }
        }
        catch (Exception)
        {
        }

        // This is also reached after a swallowed read exception, so the section is always closed.
        // Entries read before the failure remain.
        stream.CloseSection();
      }

      // Returns false on every path.
      return false;
    }

    /// <summary>
    /// Merging unique IDs after importing layout
    /// </summary>
    /// <remarks>
    /// This operation is needed because unique layout ids (e.g. for navigator info items) are loaded not before working ...
    /// </remarks>
    /// <since>7.7</since>
    internal void Merge(IDSSerialize stream)
    {
      // Loads only into an empty map. Otherwise the stream is ignored.
      if (this.uniqueLayoutIDs.Count == 0)
      {
        this.Load(stream);
      }
    }

    /// <summary>
    /// Preparing updating of file keys
    /// </summary>
    /// <remarks>
    /// @since 7.3
    /// </remarks>
    internal void PrepareFileKeyUpdate(string invalidKey)
    {
      this.invalidFileKey = invalidKey;
    }

    /// <summary>
    /// Registering unique key
    /// </summary>
    /// <remarks>
    /// This is for the case that a layout was copied or properties were cleaned.
    /// </remarks>
    /// <since>7.3</since>
    internal void Register(LayoutDocument lay)
    {
      // Keys have the form experiment + "/" + title. For example, "Exp1" and "Main" give
      // "Exp1/Main".
      string itemKey = LayouterExperimentAccess.Instance.ActiveExperimentName + this.separatorString + lay.Title;
      int id = lay.UniqueID;

      // A negative ID means none has been assigned yet.
      if (!this.IsValid(id))
      {
        // Invalid layout ID...Adding a new ID

        if (!lay.IsNew && this.uniqueLayoutIDs.Values.Contains(itemKey))
        {
          // Layout was copied... Needed to remove old one first
          foreach (KeyValuePair<int, string> pair in this.uniqueLayoutIDs)
          {
            if (pair.Value == itemKey)
            {
              // The break is required because the dictionary is being enumerated while this entry
              // is removed.
              this.uniqueLayoutIDs.Remove(pair.Key);
              break;
            }
          }
        }

        id = this.CreateUniqueId();
        lay.UniqueID = id;
        lay.SetDirtyInternal();
        this.uniqueLayoutIDs.Add(id, itemKey);
        return;
      }

      if (this.uniqueLayoutIDs.ContainsKey(id))
      {
        string registeredKey;
        if (this.uniqueLayoutIDs.TryGetValue(id, out registeredKey))
        {
          if (!string.Equals(itemKey, registeredKey))
          {
            /* Found same ID -> It is the same Layout, but the items have different IDs */
            /* Note that layout names must be unique therefore it is ok to use this search */
            bool found = false;
            foreach (KeyValuePair<int, string> pair in this.uniqueLayoutIDs)
            {
              if (pair.Value == itemKey)
              {
                found = true;
                // Adopts the ID already registered for this key. No new entry is added.
                lay.UniqueID = pair.Key;
                lay.SetDirtyInternal();
                break;
              }
            }

            if (!found)
            {
              // Found same ID -> But it is a different Layout!!! - Adding new ID...Needed for import 
              id = this.CreateUniqueId();
              lay.UniqueID = id;
              lay.SetDirtyInternal();
              this.uniqueLayoutIDs.Add(id, itemKey);
              return;
            }
          }
        }
      }
      else
      {
        // An ID that was freed earlier is not reused, so the layout gets a fresh one.
        if (this.usedUniqueIDs.Contains(id))
        {
          id = lay.UniqueID = this.CreateUniqueId();
          lay.SetDirtyInternal();
          this.uniqueLayoutIDs.Add(id, itemKey);
          return;
        }

        if (lay.UniqueID != id)
        {
          lay.UniqueID = id;
          lay.SetDirtyInternal();
        }

        // An unseen, unused ID from the layout is claimed as is.
        this.uniqueLayoutIDs.Add(id, itemKey);
      }
    }

    /// <summary>
    /// Removing Unique Id from the managed List with its full path.
    /// </summary>
    /// <param name="itemKey">complete path in the layout tree</param>
    internal void RemoveByName(string itemKey)
    {
      itemKey = LayouterExperimentAccess.Instance.ActiveExperimentName + this.separatorString + itemKey;

      if (this.uniqueLayoutIDs.ContainsValue(itemKey))
      {
        int uniqueID = -1;
        // There is no break, so if several entries match, the last one enumerated is removed.
        foreach (KeyValuePair<int, string> pair in this.uniqueLayoutIDs)
        {
          if (pair.Value == itemKey)
          {
            uniqueID = pair.Key;
          }
        }

        this.RemoveId(uniqueID);
      }
    }

    /// <summary>
    /// Save unique IDs to disc
    /// </summary>
    /// <remarks>
    /// @since 7.3
    /// </remarks>
    internal void Save(IDSSerialize stream)
    {
      if (stream.NewSection(this.sectionName) == 0)
      {
        IDSStreamInfo info = stream as IDSStreamInfo;
        if (info != null)
        {
          info.CurrentSectionVersion = version;
        }

        // Layout is Count, then File1/Id1 … FileN/IdN, 1-based, matching the load loops. Two
        // entries give Count=2, File1, Id1, File2, Id2.
        stream.WriteData("Count", this.uniqueLayoutIDs.Count);
        int i = 1;
        foreach (KeyValuePair<int, string> pair in this.uniqueLayoutIDs)
        {
          stream.WriteData("File" + i.ToString(), pair.Value);
          // The post-increment keeps File and Id on the same index.
          stream.WriteData("Id" + (i++).ToString(), pair.Key);
        }

        stream.CloseSection();
      }
    }

    /// <summary>
    /// Unregistering unique key
    /// </summary>
    /// <remarks>
    /// This is for the case that a layout will be deleted.
    /// </remarks>
    /// <since>7.3</since>
    internal void Unregister(LayoutDocument lay)
    {
      this.RemoveId(lay.UniqueID);
    }

    /// <summary>
    /// Updating file keys
    /// </summary>
    /// <remarks>
    /// @since 7.3
    /// </remarks>
    internal void UpdateFileKey(string newKey)
    {
      // Runs only after PrepareFileKeyUpdate. The key is reset at the end, so each preparation
      // applies once.
      if (this.invalidFileKey != null)
      {
        // Only update file keys if available

        List<int> ids = new List<int>();
        // Matching IDs are collected first and rewritten in a second pass, so the map is not
        // changed while it is enumerated.
        foreach (KeyValuePair<int, string> pair in this.uniqueLayoutIDs)
        {
          if (pair.Value.StartsWith(this.invalidFileKey))
          {
            ids.Add(pair.Key);
          }
        }

        foreach (int id in ids)
        {
          string value = this.uniqueLayoutIDs[id];
          // Only the prefix is replaced. With invalid key "Old" and newKey "New", "Old/Main"
          // becomes "New/Main".
          value = newKey + value.Substring(this.invalidFileKey.Length);

          this.uniqueLayoutIDs[id] = value;
        }

        this.invalidFileKey = null;
      }
    }

    /// <summary>
    /// Updating layout Ids without register and unregister operations like renaming.
    /// </summary>
    /// <param name="id">The ID of the LayoutDocument.</param>
    /// <param name="newString">The new name.</param>
    /// <param name="oldString">The old name.</param>
    internal void UpdateString(int id, string newString, string oldString)
    {
      newString = LayouterExperimentAccess.Instance.ActiveExperimentName + this.separatorString + newString;
      oldString = LayouterExperimentAccess.Instance.ActiveExperimentName + this.separatorString + oldString;

      if (this.uniqueLayoutIDs.ContainsKey(id))
      {
        this.uniqueLayoutIDs.TryGetValue(id, out string registeredKey);

        // Renames only when the stored value equals the old name. Otherwise the entry is
        // unchanged.
        if (registeredKey == oldString)
        {
          this.uniqueLayoutIDs.Remove(id);
          this.uniqueLayoutIDs.Add(id, newString);
        }
      }
    }

    private int CreateUniqueId()
    {
      // The post-increment returns the current counter value and then advances it.
      int id = uniqueId++;

      // Ensure that unique id is unusedUniqueIDs
      while (this.uniqueLayoutIDs.ContainsKey(id) || this.usedUniqueIDs.Contains(id))
      {
        id = uniqueId++;
      }

      return id;
    }

    private bool IsValid(int id)
    {
      // Zero is a valid ID.
      return id >= 0;
    }

    private void LoadAndConvertVersion1(IDSSerialize stream, string name)
    {
      string countString = "Count";
      stream.ReadData(ref countString, out var countValue);
      long count = Convert.ToInt32(countValue);

      for (long i = 1; i <= count; ++i)
      {
        string dataName = "File" + i.ToString();
        stream.ReadData(ref dataName, out var fileValue);

        dataName = "Id" + i.ToString();
        stream.ReadData(ref dataName, out var idValue);
        int id = Convert.ToInt32(idValue);

        // A duplicate ID gets a fresh one so that Add does not throw.
        if (this.uniqueLayoutIDs.ContainsKey(id))
        {
          id = this.CreateUniqueId();
        }

        // Entries are prefixed with their subsection's DisplayName, giving the same "name/file"
        // form that Register builds.
        this.uniqueLayoutIDs.Add(id, name + this.separatorString + (string)fileValue);
      }
    }

    private void LoadVersion1(IDSSerialize stream)
    {
      string countString = "Count";
      stream.ReadData(ref countString, out var countValue);
      long count = Convert.ToInt32(countValue);

      for (long i = 1; i <= count; ++i)
      {
        string dataName = "File" + i.ToString();
        stream.ReadData(ref dataName, out var fileValue);

        dataName = "Id" + i.ToString();
        stream.ReadData(ref dataName, out var idValue);
        int id = Convert.ToInt32(idValue);

        // There is no duplicate check here. A repeated ID makes Add throw, which Load catches,
        // ending the read.
        this.uniqueLayoutIDs.Add(id, (string)fileValue);
      }
    }

    private void LoadVersion2(IDSSerialize stream)
    {
      string section = string.Empty;
      string displayNameKey = "DisplayName";
      stream.GetSubsection(ref section);

      while (stream.OpenSection(ref section) == 0)
      {
        string upperName;

        stream.ReadData(ref displayNameKey, out var displayNameValue);
        upperName = (string)displayNameValue;

        this.LoadAndConvertVersion1(stream, upperName);
        section = null;

        stream.CloseSection();
      }
    }

    private void LoadVersion3(IDSSerialize stream)
    {
      string countString = "Count";
      stream.ReadData(ref countString, out var countValue);
      long count = Convert.ToInt32(countValue);

      for (long i = 1; i <= count; ++i)
      {
        string dataName = "File" + i.ToString();
        stream.ReadData(ref dataName, out var fileValue);

        dataName = "Id" + i.ToString();
        stream.ReadData(ref dataName, out var idValue);
        int id = Convert.ToInt32(idValue);

        if (this.uniqueLayoutIDs.ContainsKey(id))
        {
          id = this.CreateUniqueId();
        }

        this.uniqueLayoutIDs.Add(id, (string)fileValue);
      }
    }

    private void RemoveId(int id)
    {
      this.uniqueLayoutIDs.Remove(id);
      this.usedUniqueIDs.Add(id);
      // Lowering the counter makes CreateUniqueId rescan from the freed value. The used list still
      // keeps that value from being issued again.
      uniqueId = Math.Min(uniqueId, id);
    }
  }
}

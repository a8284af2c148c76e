/*
 * Keeps the privacy state of a clip split into channels: the channel set, the selected channel,
 * each channel's privacy objects with per-channel selection and tracking, and version, magic and
 * inclusion metadata. Queries about frames, key frames, GoPs, spots and masks go straight to
 * Core.dataContext* functions. Overloads that omit the channel use selected(). Object lists in
 * _container follow Core by changing Core first and the local list only after Core reports
 * success. Most operations come in pairs: an overload with a locked flag hands the plain overload
 * to _la.access, the properties call those locked overloads with true, and object additions only
 * land locally on channels that setChannels gave a list.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

using sdk;

namespace solnevo
{
  /// <summary>
  /// Channel numbers key every per-channel dictionary here; only objectsByChannelIndex and
  /// setObjectsByChannelIndex take a position within the channel set and map it to a channel with
  /// ElementAt.
  /// </summary>
  public class PrivacyContext : SharedSection<PrivacyContext>
  {
    /// <summary>
    /// clear() writes this into both version fields, giving a Version whose four parts are all
    /// zero, whereas the constructor leaves those fields null.
    /// </summary>
    public const string INVALID_VERSION_STR = "0.0.0.0";

    /// <summary>
    /// Supplies OriginalBeginSpot to baseIndex and decides update(); set by the constructor or by
    /// init with a non-null clip, and left alone by clear().
    /// </summary>
    private Clip _clip;
    /// <summary>
    /// Channel number to that channel's objects; a list position is the object index oidx used in
    /// Core calls, which is why adds append at the end and removes drop the same index on both
    /// sides.
    /// </summary>
    private Dictionary<int, List<PrivacyObject>> _container;
    /// <summary>
    /// Fetched lazily from Core by channels() while null, replaced by setChannels; Valid reads it
    /// without fetching.
    /// </summary>
    private ChannelSet _chs;
    /// <summary>
    /// Stored and returned as is; nothing else here derives from it.
    /// </summary>
    private ChannelSet _chsSet;
    /// <summary>
    /// Cached current channel; selected() refetches it from Core whenever CAMERA.valid rejects the
    /// cached value, and setSelected stores only channels Core accepted.
    /// </summary>
    private int _selected;
    /// <summary>
    /// Both inclusion flags are plain stored values, reset to false by clear().
    /// </summary>
    private bool _spotInclusion;
    private bool _tickInclusion;
    private Version _metaDataVersion;
    private Version _usedAppVersion;
    private string _magic;
    /// <summary>
    /// Per-channel cache of the lower-bound frame index of the clip's original begin spot, filled
    /// by baseIndex and emptied only by clear().
    /// </summary>
    private Dictionary<int, int> _baseIndices;
    /// <summary>
    /// Index into currentObjects(); it is range-checked only when set, and is not adjusted when
    /// objects are later added or removed.
    /// </summary>
    private int _operatingObjectIndex;
    /// <summary>
    /// One selected object per channel, written by setSelectedObject and read by selectedObject.
    /// </summary>
    private Dictionary<int, PrivacyObject> _selectedObjects;

    /// <summary>
    /// Invoked by setSelectedObject with the passed object when the selection changes and
    /// updateBound is true.
    /// </summary>
    private Func<PrivacyObject, bool> _fnSetSelectedObject;

    /// <summary>
    /// Per-channel tracking lists, each created on first use by setTrackingObject.
    /// </summary>
    private Dictionary<int, List<PrivacyObject>> _trackingObjects;
    private Func<PrivacyObject, bool> _fnSetTrackingObject;

    public PrivacyContext() : this(null)
    {
    }
    /// <summary>
    /// All four dictionaries are created here and never replaced, so they are never null
    /// afterwards; the channel sets stay null until set or fetched.
    /// </summary>
    public PrivacyContext(Clip clip) : base()
    {
      _clip = clip;
      _container = new Dictionary<int, List<PrivacyObject>>();
      _selectedObjects = new Dictionary<int, PrivacyObject>();
      _trackingObjects = new Dictionary<int, List<PrivacyObject>>();
      _baseIndices = new Dictionary<int, int>();
    }

    /// <summary>
    /// A null clip is ignored, so init can't detach the current clip.
    /// </summary>
    public void init(Clip clip)
    {
      if (clip != null)
      {
        _clip = clip;
      }
    }

    public bool update(bool locked) => _la.access(true, update, locked);
    /// <summary>
    /// Reports only whether a clip is attached; no state changes.
    /// </summary>
    public bool update() => _clip != null;

    public void clear(bool locked) => _la.access(true, clear, locked);
    public void clear()
    {
      _container.clear();
      _chs.clear();
      _chsSet.clear();
      _selected.exchange(-1);
      _selectedObjects.clear();
      _trackingObjects.clear();

      _metaDataVersion = new Version(INVALID_VERSION_STR);
      _spotInclusion = false;
      _tickInclusion = false;
      _magic = "";
      _usedAppVersion = new Version(INVALID_VERSION_STR);
      _operatingObjectIndex = 0;
      _baseIndices.clear();
      // Core's data context is reset after the local mirrors are emptied.
      Core.dataContextReset();
    }

    public List<PrivacyObject> objectsByChannelIndex(int idx, bool locked) => _la.access<int, List<PrivacyObject>>(objectsByChannelIndex, idx, locked);
    /// <summary>
    /// idx is a position in the channel set, not a channel number: if the set enumerates as 2, 5,
    /// 7, idx 1 maps to channel 5 and returns its list. An idx rejected by INDEX.valid, or a
    /// channel with no list, gives null. The set is read through the ChannelSet property, which
    /// calls channels(true).
    /// </summary>
    public List<PrivacyObject> objectsByChannelIndex(int idx)
    {
      List<PrivacyObject> ret = null;
      var channels = ChannelSet;
      if (INDEX.valid(idx, channels.Count))
      {
        var ch = channels.ElementAt(idx);
        _container.TryGetValue(ch, out ret);
      }
      return ret;
    }

    public void setObjectsByChannelIndex(int idx, List<PrivacyObject> objs, bool locked) => _la.access(true, setObjectsByChannelIndex, idx, objs, locked);
    /// <summary>
    /// Swaps the whole list for the channel at that position without telling Core, so the list's
    /// order has to match Core's object indices; a rejected idx changes nothing.
    /// </summary>
    public void setObjectsByChannelIndex(int idx, List<PrivacyObject> objs)
    {
      var channels = ChannelSet;
      if (INDEX.valid(idx, channels.Count))
      {
        var ch = channels.ElementAt(idx);
        _container[ch] = objs;
      }
    }

    public bool push(FrameElement fe, bool locked = false) => _la.access<FrameElement, bool>(push, fe, locked);
    public bool push(FrameElement fe)
    {
      // Null frames, non-video frames and B-frames give false before Core sees them; for others
      // Core's answer is returned.
      return fe?.IsVideo == true && !fe.FrameType.isBFrame() && Core.dataContextPushFrame(fe);
    }

    public bool buildChannelInfoElement(int ch, bool locked = false) => _la.access<int, bool>(buildChannelInfoElement, ch, locked);
    public bool buildChannelInfoElement(int ch)
    {
      // Only channels in the current set, fetched lazily if needed, reach Core.
      return channels().Contains(ch) && Core.dataContextBuildChannelInfoElement(ch);
    }

    public ChannelSet channels(bool locked = false) => _la.access(channels, locked);
    /// <summary>
    /// The first call while _chs is null asks Core and caches the set; later calls return the cache
    /// until setChannels or clear changes it.
    /// </summary>
    public ChannelSet channels() => _chs = _chs ?? Core.dataContextChannelSet();

    public void setChannels(ChannelSet chs, bool locked = false) => _la.access(true, setChannels, chs, locked);
    /// <summary>
    /// Core is updated before the cache. Every existing object list is thrown away and each channel
    /// gets a fresh empty list, so objects added earlier are gone locally; _selectedObjects,
    /// _trackingObjects and _baseIndices keep their entries.
    /// </summary>
    public void setChannels(ChannelSet chs)
    {
      Core.dataContextSetChannelSet(chs);
      _chs = chs;

      if (_container != null)
      {
        _container.Clear();

        // Avoid clear() for delay of initiazation objects 
        foreach (var c in _chs)
        {
          _container.Add(c, new List<PrivacyObject>());
        }
      }
    }

    public ChannelSet channelsSet(bool locked = false) => _la.access(channelsSet, locked);
    public ChannelSet channelsSet() => _chsSet;

    public void setChannelsSet(ChannelSet chs, bool locked = false) => _la.access(true, setChannelsSet, chs, locked);
    public void setChannelsSet(ChannelSet chs)
    {
      _chsSet = chs;
    }

    public int selected(bool locked = false) => _la.access(-1, selected, locked);
    /// <summary>
    /// Falls back to Core's current channel, and caches it, whenever the stored value fails
    /// CAMERA.valid.
    /// </summary>
    public int selected()
    {
      if (!CAMERA.valid(_selected)) _selected = Core.dataContextCurrentChannel();
      return _selected;
    }

    public void setSelected(int ch, bool locked = false) => _la.access(true, setSelected, ch, locked);
    public void setSelected(int ch)
    {
      // The cache changes only when Core accepts the channel, so a rejected channel keeps the
      // previous selection.
      if (Core.dataContextSetCurrentChannel(ch)) _selected = ch;
    }

    public bool tickInclusion(bool locked = false) => _la.access(tickInclusion, locked);
    public bool tickInclusion() => _tickInclusion;

    public void setTickInclusion(bool inc, bool locked = false) => _la.access(true, setTickInclusion, inc, locked);
    public void setTickInclusion(bool inc) => _tickInclusion = inc;

    public bool spotInclusion(bool locked = false) => _la.access(spotInclusion, locked);
    public bool spotInclusion() => _spotInclusion;

    public void setSpotInclusion(bool inc, bool locked = false) => _la.access(true, setSpotInclusion, inc, locked);
    public void setSpotInclusion(bool inc) => _spotInclusion = inc;

    public Version metaDataVersion(bool locked = false) => _la.access(metaDataVersion, locked);
    public Version metaDataVersion() => _metaDataVersion;

    public void setMetaDataVersion(Version ver, bool locked = false) => _la.access(true, setMetaDataVersion, ver, locked);
    public void setMetaDataVersion(Version ver) => _metaDataVersion = ver;

    public Version usedAppVersion(bool locked = false) => _la.access(usedAppVersion, locked);
    public Version usedAppVersion() => _usedAppVersion;

    public void setUsedAppVersion(Version ver, bool locked = false) => _la.access(true, setUsedAppVersion, ver, locked);
    public void setUsedAppVersion(Version ver) => _usedAppVersion = ver;

    public string magic(bool locked = false) => _la.access(magic, locked);
    public string magic() => _magic;

    public void setMagic(string magic, bool locked = false) => _la.access(true, setMagic, magic, locked);
    public void setMagic(string magic) => _magic = magic;

    public int operatingObjectIndex(bool locked = false) => _la.access(-1, operatingObjectIndex, locked);
    public int operatingObjectIndex() => _operatingObjectIndex;

    public void setOperatingObjectIndex(int oidx, bool locked = false) => _la.access(true, setOperatingObjectIndex, oidx, locked);
    /// <summary>
    /// An index outside currentObjects(), or a selected channel with no list, leaves the previous
    /// value in place.
    /// </summary>
    public void setOperatingObjectIndex(int oidx)
    {
      var objects = currentObjects();
      if (objects != null && INDEX.valid(oidx, objects.Count))
      {
        _operatingObjectIndex = oidx;
      }
    }

    public List<PrivacyObject> currentObjects(bool locked = false) => _la.access(currentObjects, locked);
    /// <summary>
    /// Reads the _selected field directly, so unlike selected() it never asks Core for the channel;
    /// a selection without a list gives null.
    /// </summary>
    public List<PrivacyObject> currentObjects() => objects(_selected);

    public List<PrivacyObject> objects(int ch, bool locked = false) => _la.access(objects, ch, locked);
    /// <summary>
    /// Null for a channel that has no list, that is, one not in the set last passed to setChannels.
    /// </summary>
    public List<PrivacyObject> objects(int ch)
    {
      List<PrivacyObject> ret = null;
      if (_container != null)
      {
        _container.TryGetValue(ch, out ret);
      }

      return ret;
    }

    public PrivacyObject currentObject(bool locked = false) => _la.access(currentObject, locked);
    /// <summary>
    /// Null when the selected channel has no list or the operating index no longer fits it, for
    /// example after objects were removed.
    /// </summary>
    public PrivacyObject currentObject()
    {
      var objects = currentObjects();
      var oidx = operatingObjectIndex();
      if (objects == null || !INDEX.valid(oidx, objects.Count)) return null;
      return objects[oidx];
    }

    public bool addObject(PrivacyObject obj, bool locked = false) => _la.access(true, addObject, obj, locked);
    /// <summary>
    /// Core is told first with indexing on; the local append happens only after Core succeeds, and
    /// true comes back only when a local list existed too. The handle Core writes into pch is
    /// discarded.
    /// </summary>
    public bool addObject(PrivacyObject obj)
    {
      bool ret = false;
      IntPtr pch = IntPtr.Zero;
      if (Core.dataContextAddObject(obj.Channel, obj.Name, true, ref pch))
      {
        var objects = this.objects(obj.Channel);
        if (objects != null)
        {
          objects.Add(obj);
          ret = true;
        }
      }
      return ret;
    }

    // Be Careful : not thread safe! let caller handle!!
    public IntPtr addObjectOp(PrivacyObject obj, bool index = true, bool locked = false) => _la.access(true, addObjectOp, obj, index, locked);
    /// <summary>
    /// Returns the handle Core wrote, or IntPtr.Zero if it wrote none. With index false the object
    /// is registered in Core only and not appended locally; addObjectIndex takes such a handle to
    /// append it later.
    /// </summary>
    public IntPtr addObjectOp(PrivacyObject obj, bool index = true)
    {
      IntPtr pch = IntPtr.Zero;
      if (Core.dataContextAddObject(obj.Channel, obj.Name, index, ref pch))
      {
        if (index)
        {
          var objects = this.objects(obj.Channel);
          if(objects != null)
          {
            objects.Add(obj);
          }
        }
      }
      return pch;
    }
    public bool addObjectIndex(IntPtr pch, PrivacyObject obj, bool locked = false) => _la.access(true, addObjectIndex, pch, obj, locked);
    /// <summary>
    /// The new object's index is the current list length, so Core and the list agree on it: with 3
    /// objects on the channel, Core records index 3 and the object lands at position 3. A channel
    /// without a list returns false without calling Core.
    /// </summary>
    public bool addObjectIndex(IntPtr pch, PrivacyObject obj)
    {
      bool ret = false;
      var objects = this.objects(obj.Channel);
      if(objects != null)
      {
        int oidx = objects.Count;
        if (Core.dataContextChannelOperationAppendObjectIndex(pch, obj.Name, oidx))
        {
          objects.Add(obj);
          ret = true;
        }
      }
      return ret;
    }

    public bool removeObject(int ch, int oidx, bool locked = false) => _la.access(true, removeObject, ch, oidx, locked);
    /// <summary>
    /// Core deletes first; the same index is then removed locally, so later objects shift down by
    /// one in both places and stay aligned.
    /// </summary>
    public bool removeObject(int ch, int oidx)
    {
      bool ret = false;
      if (CAMERA.valid(ch) && INDEX.valid(oidx) && Core.dataContextDeleteObject(ch, oidx))
      {
        var objects = this.objects(ch);
        if (objects != null)
        {
          objects.RemoveAt(oidx);
          ret = true;
        }
      }
      return ret;
    }

    public bool removeObject(int oidx, bool locked = false) => _la.access(true, removeObject, oidx, locked);
    /// <summary>
    /// Uses the selected channel.
    /// </summary>
    public bool removeObject(int oidx)
    {
      return removeObject(selected(), oidx);
    }

    public bool removeObject(PrivacyObject obj, bool locked = false) => _la.access(true, removeObject, obj, locked);
    /// <summary>
    /// Finds the object by channel and name through objectIndex; a null object becomes channel -1
    /// and index -1.
    /// </summary>
    public bool removeObject(PrivacyObject obj)
    {
      return removeObject(obj?.Channel ?? -1, objectIndex(obj));
    }

    public bool updateObject(int ch, int oidx, PrivacyObject to, bool locked = false) => _la.access(true, updateObject, ch, oidx, to, locked);
    /// <summary>
    /// The replacement has to belong to the same channel and the index has to fit objectsCount(ch).
    /// Core renames the entry to to.Name before the local slot is overwritten, keeping names
    /// aligned, which objectIndex depends on.
    /// </summary>
    public bool updateObject(int ch, int oidx, PrivacyObject to)
    {
      bool ret = false;
      if (CAMERA.valid(ch) && INDEX.valid(oidx, objectsCount(ch)) && to != null && to.Channel == ch &&
        Core.dataContextRenameObject(ch, oidx, to.Name))
      {
        var objects = this.objects(ch);
        if (objects != null)
        {
          objects[oidx] = to;
          ret = true;
        }
      }
      return ret;
    }

    public bool updateObject(int oidx, PrivacyObject to, bool locked = false) => _la.access(true, updateObject, oidx, to, locked);
    public bool updateObject(int oidx, PrivacyObject to)
    {
      return updateObject(selected(), oidx, to);
    }

    public bool updateObject(PrivacyObject from, PrivacyObject to, bool locked = false) => _la.access(true, updateObject, from, to, locked);
    /// <summary>
    /// from is found by name, so to may carry a new name; a null from throws NullReferenceException
    /// at from.Channel.
    /// </summary>
    public bool updateObject(PrivacyObject from, PrivacyObject to)
    {
      return updateObject(from.Channel, objectIndex(from), to);
    }

    // Be Careful : not thread safe! let caller handle!!
    public bool clearObjectIndicesOp(int ch, IntPtr pch, bool locked = false) => _la.access(true, clearObjectIndicesOp, ch, pch, locked);
    /// <summary>
    /// True when Core cleared the handle's indices, even if the channel had no local list to empty.
    /// </summary>
    public bool clearObjectIndicesOp(int ch, IntPtr pch)
    {
      bool ret = false;
      if (CAMERA.valid(ch) && Core.dataContextChannelOperationClearObjectIndices(pch))
      {
        var objects = this.objects(ch);
        if (objects != null)
        {
          objects.Clear();
        }
        ret = true;
      }
      return ret;
    }

    public int objectIndex(PrivacyObject obj, bool locked = false) => _la.access(-1, objectIndex, obj, locked);
    /// <summary>
    /// Matches by Name inside the object's own channel and takes the first hit; -1 for a null
    /// object, a channel without a list, or no match. Two objects with one name on a channel both
    /// resolve to the first.
    /// </summary>
    public int objectIndex(PrivacyObject obj)
    {
      return objects(obj?.Channel ?? -1)?.FindIndex(o => o.Name == (obj?.Name ?? ""))??-1;
    }

    public int objectsCount(int ch, bool locked = false) => _la.access(objectsCount, ch, locked);
    public int objectsCount(int ch)
    {
      // 0 for a channel without a list.
      return objects(ch)?.Count??0;
    }

    public bool setMaskOp(IntPtr pobj, int midx, PrivacyMask mask, bool locked = false) => _la.access(true, setMaskOp, pobj, midx, mask, locked);
    /// <summary>
    /// A zero handle, an index failing INDEX.valid, or a null or not Valid mask returns false
    /// without calling Core.
    /// </summary>
    public bool setMaskOp(IntPtr pobj, int midx, PrivacyMask mask)
    {
      bool ret = false;
      if (pobj != IntPtr.Zero && INDEX.valid(midx) && mask?.Valid == true)
      {
        ret = Core.dataContextObjectOperationSetMask(pobj, midx, mask);
      }
      return ret;
    }

    public RectF maskOp(IntPtr pobj, int midx, bool locked = false) => _la.access(maskOp, pobj, midx, locked);
    public RectF maskOp(IntPtr pobj, int midx)
    {
      return new RectF(Core.dataContextObjectOperationGetMask(pobj, midx));
    }

    //-- Derived by dataContext
    public int frameCount(int ch, bool locked = false) => _la.access(frameCount, ch, locked);
    public int frameCount(int ch)
    {
      return Core.dataContextFrameCount(ch);
    }

    public int frameCount(bool locked = false) => _la.access(frameCount, locked);
    /// <summary>
    /// Overloads without ch, here and below, substitute selected(), which may first ask Core for
    /// the current channel.
    /// </summary>
    public int frameCount()
    {
      return Core.dataContextFrameCount(selected());
    }

    public int keyFrameCount(int ch, bool locked = false) => _la.access(keyFrameCount, ch, locked);
    public int keyFrameCount(int ch)
    {
      return Core.dataContextKeyFrameCount(ch);
    }

    public int frameType(int ch, int fidx, bool locked = false) => _la.access(255, frameType, ch, fidx, locked);
    public int frameType(int ch, int fidx)
    {
      return Core.dataContextFrameTypeByIndex(ch, fidx);
    }

    public int frameType(int fidx, bool locked = false) => _la.access(255, frameType, fidx, locked);
    public int frameType(int fidx)
    {
      return Core.dataContextFrameTypeByIndex(selected(), fidx);
    }

    public int frameType(int ch, Spot spot, bool locked = false) => _la.access(255, frameType, ch, spot, locked);
    public int frameType(int ch, Spot spot)
    {
      return Core.dataContextFrameTypeBySpot(ch, spot);
    }

    public int frameType(Spot spot, bool locked = false) => _la.access(255, frameType, spot, locked);
    public int frameType(Spot spot)
    {
      return Core.dataContextFrameTypeBySpot(selected(), spot);
    }

    public uint tickAmount(int ch, bool locked = false) => _la.access(tickAmount, ch, locked);
    /// <summary>
    /// Span from the channel's first to last spot via TICK.diff; 0 when either spot is null or not
    /// Valid.
    /// </summary>
    public uint tickAmount(int ch)
    {
      uint ret = 0;
      var first = firstSpot(ch);
      var last = lastSpot(ch);
      if (first != null && first.Valid && last != null && last.Valid)
      {
        ret = TICK.diff(first.Tick, last.Tick);
      }

      return ret;
    }

    public uint tickAmount(bool locked = false) => _la.access(tickAmount, locked);
    public uint tickAmount()
    {
      return tickAmount(selected());
    }

    public int firstFrameType(int ch, bool locked = false) => _la.access(255, firstFrameType, ch, locked);
    public int firstFrameType(int ch)
    {
      // Frame index 0 is the first frame.
      return frameType(ch, 0);
    }

    public int firstFrameType(bool locked = false) => _la.access(255, firstFrameType, locked);
    public int firstFrameType()
    {
      var ch = selected();
      return firstFrameType(ch);
    }

    public Spot firstSpot(int ch, bool locked = false) => _la.access(firstSpot, ch, locked);
    public Spot firstSpot(int ch)
    {
      return spotByIndex(ch, 0);
    }

    public Spot firstSpot(bool locked = false) => _la.access(firstSpot, locked);
    public Spot firstSpot()
    {
      return spotByIndex(selected(), 0);
    }

    public int lastFrameType(int ch, bool locked = false) => _la.access(255, lastFrameType, ch, locked);
    public int lastFrameType(int ch)
    {
      // An empty channel gives index -1, which is passed to Core as is.
      return frameType(ch, frameCount(ch) - 1);
    }

    public int lastFrameType(bool locked = false) => _la.access(255, lastFrameType, locked);
    public int lastFrameType()
    {
      var ch = selected();
      return frameType(ch, frameCount(ch) - 1);
    }

    public int lastFrameIndex(int ch, bool locked = false) => _la.access(-1, lastFrameIndex, ch, locked);
    public int lastFrameIndex(int ch)
    {
      // frameCount minus one, so -1 for a channel with no frames.
      return frameCount(ch) - 1;
    }

    public int lastFrameIndex(bool locked = false) => _la.access(-1, lastFrameIndex, locked);
    public int lastFrameIndex()
    {
      return frameCount() - 1;
    }

    public Spot lastSpot(int ch, bool locked = false) => _la.access(lastSpot, ch, locked);
    public Spot lastSpot(int ch)
    {
      var lidx = lastFrameIndex(ch);
      // With no frames, index -1 reaches spotByIndex; tickAmount checks the result for null and
      // Valid before using it.
      return spotByIndex(ch, lidx);
    }

    public Spot lastSpot(bool locked = false) => _la.access(lastSpot, locked);
    public Spot lastSpot()
    {
      var ch = selected();
      var lidx = lastFrameIndex(ch);
      return spotByIndex(ch, lidx);
    }

    public int baseIndex(bool locked = false) => _la.access(0, baseIndex, locked);
    public int baseIndex()
    {
      return baseIndex(selected());
    }

    public int baseIndex(int ch, bool locked = false) => _la.access(0, baseIndex, ch, locked);
    /// <summary>
    /// 0 without a clip or when OriginalBeginSpot is invalid. Otherwise the first call for a
    /// channel asks Core for the lower-bound index of that spot, keeps 0 if INDEX.valid rejects it,
    /// and caches it: a lower bound of 15 on channel 2 is served from the cache afterwards.
    /// Attaching another clip through init doesn't empty the cache; clear() does.
    /// </summary>
    public int baseIndex(int ch)
    {
      int ret = 0;
      if (_clip != null && _clip.OriginalBeginSpot.valid())
      {
        var spot = _clip.OriginalBeginSpot;

        if (_baseIndices.contains(ch))
        {
          ret = _baseIndices.at(ch);
        }
        else
        {
          ret = Core.dataContextLowerBoundIndexBySpot(ch, spot);
          if (!INDEX.valid(ret))
          {
            ret = 0;
          }
          _baseIndices.setAt(ch, ret);
        }
      }

      return ret;
    }

    public int frameIndex(int ch, Spot spot, bool locked = false) => _la.access(-1, frameIndex, ch, spot, locked);
    /// <summary>
    /// Spot to frame index; setMask and mask use this frame index as the mask index midx.
    /// </summary>
    public int frameIndex(int ch, Spot spot)
    {
      return Core.dataContextFrameIndexBySpot(ch, spot);
    }

    public int frameIndex(Spot spot, bool locked = false) => _la.access(-1, frameIndex, spot, locked);
    public int frameIndex(Spot spot)
    {
      return Core.dataContextFrameIndexBySpot(selected(), spot);
    }

    public int keyFrameIndex(int ch, int fidx, bool xAsKey = true, bool locked = false) => _la.access(-1, keyFrameIndex, ch, fidx, xAsKey, locked);
    public int keyFrameIndex(int ch, int fidx, bool xAsKey = true)
    {
      return Core.dataContextKeyFrameIndexByIndex(ch, fidx, xAsKey);
    }

    public int keyFrameIndex(int fidx, bool xAsKey = true, bool locked = false) => _la.access(-1, keyFrameIndex, fidx, xAsKey, locked);
    public int keyFrameIndex(int fidx, bool xAsKey = true)
    {
      return Core.dataContextKeyFrameIndexByIndex(selected(), fidx, xAsKey);
    }

    public int keyFrameIndex(int ch, Spot spot, bool xAsKey = true, bool locked = false) => _la.access(-1, keyFrameIndex, ch, spot, xAsKey, locked);
    public int keyFrameIndex(int ch, Spot spot, bool xAsKey = true)
    {
      return Core.dataContextKeyFrameIndexBySpot(ch, spot, xAsKey);
    }

    public int keyFrameIndex(Spot spot, bool xAsKey = true, bool locked = false) => _la.access(-1, keyFrameIndex, spot, xAsKey, locked);
    public int keyFrameIndex(Spot spot, bool xAsKey = true)
    {
      return Core.dataContextKeyFrameIndexBySpot(selected(), spot, xAsKey);
    }

    public int keyFrameIndexByGoPIndex(int ch, int gidx, bool locked = false) => _la.access(-1, keyFrameIndexByGoPIndex, ch, gidx, locked);
    public int keyFrameIndexByGoPIndex(int ch, int gidx)
    {
      return Core.dataContextKeyFrameIndexByGopIndex(ch, gidx);
    }

    public Spot spotByIndex(int ch, int fidx, bool locked = false) => _la.access(spotByIndex, ch, fidx, locked);
    public Spot spotByIndex(int ch, int fidx)
    {
      return Core.dataContextSpotByIndex(ch, fidx);
    }

    public Spot spotByIndex(int fidx, bool locked = false) => _la.access(spotByIndex, fidx, locked);
    public Spot spotByIndex(int fidx)
    {
      return Core.dataContextSpotByIndex(selected(), fidx);
    }

    public Spot keyFrameSpot(int ch, Spot spot, bool xAsKey = true, bool locked = false) => _la.access(keyFrameSpot, ch, spot, xAsKey, locked);
    public Spot keyFrameSpot(int ch, Spot spot, bool xAsKey = true)
    {
      // Two steps: the key frame index for the spot, then that frame's spot.
      return spotByIndex(ch, keyFrameIndex(ch, spot, xAsKey));
    }

    public Spot keyFrameSpot(int ch, int fidx, bool xAsKey = true, bool locked = false) => _la.access(keyFrameSpot, ch, fidx, xAsKey, locked);
    public Spot keyFrameSpot(int ch, int fidx, bool xAsKey)
    {
      return spotByIndex(ch, keyFrameIndex(ch, fidx, xAsKey));
    }

    public Spot keyFrameSpotByGoPIndex(int ch, int gidx, bool xAsKey = true, bool locked = false) => _la.access(keyFrameSpotByGoPIndex, ch, gidx, xAsKey, locked);
    public Spot keyFrameSpotByGoPIndex(int ch, int gidx, bool xAsKey = true)
    {
      // GoP index to key frame index, then to that frame's spot.
      return spotByIndex(ch, keyFrameIndexByGoPIndex(ch, gidx));
    }

    public int gopSize(int ch, int fidx, bool locked = false) => _la.access(gopSize, ch, fidx, locked);
    public int gopSize(int ch, int fidx)
    {
      return Core.dataContextGoPSizeByFrameIndex(ch, fidx);
    }

    public int gopSize(int fidx, bool locked = false) => _la.access(gopSize, fidx, locked);
    public int gopSize(int fidx)
    {
      return Core.dataContextGoPSizeByFrameIndex(selected(), fidx);
    }

    public int gopSizeByGoPIndex(int ch, int gidx, bool locked = false) => _la.access(gopSizeByGoPIndex, ch, gidx, locked);
    public int gopSizeByGoPIndex(int ch, int gidx)
    {
      return Core.dataContextGoPSizeByGoPIndex(ch, gidx);
    }

    public int gopSizeByGoPIndex(int gidx, bool locked = false) => _la.access(gopSizeByGoPIndex, gidx, locked);
    public int gopSizeByGoPIndex(int gidx)
    {
      return Core.dataContextGoPSizeByGoPIndex(selected(), gidx);
    }

    public int gopIndex(int ch, int fidx, bool locked = false) => _la.access(-1, gopIndex, ch, fidx, locked);
    public int gopIndex(int ch, int fidx)
    {
      return Core.dataContextGoPIndexByFrameIndex(ch, fidx);
    }

    public int gopIndex(int fidx, bool locked = false) => _la.access(-1, gopIndex, fidx, locked);
    public int gopIndex(int fidx)
    {
      return Core.dataContextGoPIndexByFrameIndex(selected(), fidx);
    }

    public int gopIndex(int ch, Spot spot, bool locked = false) => _la.access(-1, gopIndex, ch, spot, locked);
    public int gopIndex(int ch, Spot spot)
    {
      // Spot to frame index first, then frame index to GoP index.
      return Core.dataContextGoPIndexByFrameIndex(ch, frameIndex(ch, spot));
    }

    public int gopIndex(Spot spot, bool locked = false) => _la.access(-1, gopIndex, spot, locked);
    public int gopIndex(Spot spot)
    {
      return Core.dataContextGoPIndexByFrameIndex(selected(), frameIndex(spot));
    }

    public bool contains(int ch, Spot spot, bool locked = false) => _la.access(contains, ch, spot, locked);
    public bool contains(int ch, Spot spot)
    {
      return Core.dataContextContainSpot(ch, spot);
    }

    public bool contains(Spot spot, bool locked = false) => _la.access(contains, spot, locked);
    public bool contains(Spot spot)
    {
      return Core.dataContextContainSpot(selected(), spot);
    }

    public bool containsKey(int ch, Spot spot, bool xAsKey = true, bool locked = false) => _la.access(containsKey, ch, spot, xAsKey, locked);
    public bool containsKey(int ch, Spot spot, bool xAsKey = true)
    {
      return Core.dataContextContainsKeyFrameSpot(ch, spot, xAsKey);
    }

    public bool containsKey(Spot spot, bool xAsKey = true, bool locked = false) => _la.access(containsKey, spot, xAsKey, locked);
    public bool containsKey(Spot spot, bool xAsKey = true)
    {
      return Core.dataContextContainsKeyFrameSpot(selected(), spot, xAsKey);
    }

    public bool setMask(int ch, int oidx, int midx, PrivacyMask mask, bool locked = false) => _la.access(true, setMask, ch, oidx, midx, mask, locked);
    public bool setMask(int ch, int oidx, int midx, PrivacyMask mask)
    {
      // midx is a frame index of the channel, the same space setMask(obj, spot) builds from a
      // spot.
      return Core.dataContextSetMaskByIndex(ch, oidx, midx, mask);
    }

    public bool setMask(int oidx, int midx, PrivacyMask mask, bool locked = false) => _la.access(true, setMask, oidx, midx, mask, locked);
    public bool setMask(int oidx, int midx, PrivacyMask mask)
    {
      return Core.dataContextSetMaskByIndex(selected(), oidx, midx, mask);
    }

    public bool setMask(PrivacyObject obj, int midx, PrivacyMask mask, bool locked = false) => _la.access(true, setMask, obj, midx, mask, locked);
    public bool setMask(PrivacyObject obj, int midx, PrivacyMask mask)
    {
      // Addresses the object by channel and name rather than by index; obj must not be null.
      return Core.dataContextSetMaskByObjectName(obj.Channel, obj.Name, midx, mask);
    }

    public bool setMask(PrivacyObject obj, Spot spot, PrivacyMask mask, bool locked = false) => _la.access(setMask, obj, spot, mask, locked);
    public bool setMask(PrivacyObject obj, Spot spot, PrivacyMask mask)
    {
      // The spot's frame index is used as the mask index.
      var midx = frameIndex(obj.Channel, spot);
      return Core.dataContextSetMaskByObjectName(obj.Channel, obj.Name, midx, mask);
    }

    public RectF mask(int ch, int oidx, int midx, bool locked = false) => _la.access(mask, ch, oidx, midx, locked);
    public RectF mask(int ch, int oidx, int midx)
    {
      return new RectF(Core.dataContextMaskByIndex(ch, oidx, midx));
    }

    public RectF mask(int oidx, int midx, bool locked = false) => _la.access(mask, oidx, midx, locked);
    public RectF mask(int oidx, int midx)
    {
      // A null result from Core becomes an empty RectF.
      var rst = Core.dataContextMaskByIndex(selected(), oidx, midx);

      return (rst != null ? new RectF(rst) : new RectF());
    }

    public RectF mask(PrivacyObject obj, int midx, bool locked = false) => _la.access(mask, obj, midx, locked);
    public RectF mask(PrivacyObject obj, int midx)
    {
      // A null object goes to Core as channel -1 with an empty name; a null result becomes an
      // empty RectF.
      var ch = ((obj != null) ? obj.Channel : -1);
      var oname = ((obj != null) ? obj.Name : "");
      var rst = Core.dataContextMaskByObjectName(ch, oname, midx);
      return (rst != null ? new RectF(rst) : new RectF());
    }

    public RectF mask(PrivacyObject obj, Spot spot, bool locked = false) => _la.access(mask, obj, spot, locked);
    public RectF mask(PrivacyObject obj, Spot spot)
    {
      var ch = ((obj != null) ? obj.Channel : -1);
      var oname = ((obj != null) ? obj.Name : "");
      // Same null handling as the index overload, after turning the spot into a frame index.
      var midx = frameIndex(ch, spot);
      var rst = Core.dataContextMaskByObjectName(ch, oname, midx);

      return (rst != null ? new RectF(rst) : new RectF());
    }

    public bool reversed(int ch, bool locked = false) => _la.access(reversed, ch, locked);
    public bool reversed(int ch)
    {
      // false both when Core reports failure and when the channel is not reversed; callers can't
      // tell them apart.
      bool ret = false;
      if (false == Core.dataContextChannelReversed(ch, ref ret)) return false;
      return ret;
    }

    public bool reversed(bool locked = false) => _la.access(reversed, locked);
    public bool reversed()
    {
      bool ret = false;
      if (false == Core.dataContextChannelReversed(selected(), ref ret)) return false;
      return ret;
    }

    public bool setReversed(int ch, bool rev, bool locked = false) => _la.access(true, setReversed, ch, rev, locked);
    public bool setReversed(int ch, bool rev)
    {
      return Core.dataContextSetChannelReversed(ch, rev);
    }

    public bool setReversed(bool rev, bool locked = false) => _la.access(setReversed, rev, locked);
    public bool setReversed(bool rev)
    {
      return Core.dataContextSetChannelReversed(selected(), rev);
    }

    public Dictionary<int, bool> reversedMap(bool locked = false) => _la.access(reversedMap, locked);
    public Dictionary<int, bool> reversedMap()
    {
      // One Core query per channel in the current set.
      var map = new Dictionary<int, bool>();
      foreach (var ch in channels())
      {
        map[ch] = reversed(ch);
      }
      return map;
    }

    public bool setReversedMap(Dictionary<int, bool> rmap, bool locked = false) => _la.access(true, setReversedMap, rmap, locked);
    /// <summary>
    /// The result starts as whether channels() == a ChannelSet built from the map's keys, then each
    /// entry is applied in enumeration order; the first failed setReversed makes it false and
    /// stops, leaving earlier entries applied. With {1: true, 2: false} where channel 2 fails,
    /// channel 1 stays reversed and false is returned. A null map returns false with nothing
    /// changed.
    /// </summary>
    public bool setReversedMap(Dictionary<int, bool> rmap)
    {
      bool ret = false;
      if (rmap != null)
      {
        ret = (channels() == new ChannelSet(rmap.Keys));

        foreach (var kv in rmap)
        {
          var rev = false;
          if (rmap.TryGetValue(kv.Key, out rev))
          {
            if (false == setReversed(kv.Key, rev))
            {
              ret = false;
              break;
            }
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// convert scope to index range in the frame index space
    /// </summary>
    /// <param name="ch"></param>
    /// <param name="scope"></param>
    /// <param name="locked"></param>
    /// <returns>tuple: 0 for start frame index, 1 for end frame index</returns>
    public Tuple<int, int> scopeToRange(int ch, Scope scope, bool locked = false) => _la.access(scopeToRange, ch, scope, locked);
    public Tuple<int, int> scopeToRange(int ch, Scope scope)
    {
      return Core.dataContextScopeToIndexRange(ch, scope, true);
    }

    public Dictionary<int, Tuple<int, int>> scopeToRange(ChannelSet chs, Scope scope, Spot originalBegin, bool locked = false) => _la.access(scopeToRange, chs, scope, originalBegin, locked);
    /// <summary>
    /// Empty for no channels or an invalid scope. When the original begin spot is valid and inside
    /// the scope, Core is asked with inclusion off and each range's start becomes that spot's frame
    /// index, or 0 if invalid: a Core range (10, 40) with the begin spot at frame 25 becomes (25,
    /// 40). Channels whose range is null or has -1 at either end are left out.
    /// </summary>
    public Dictionary<int, Tuple<int, int>> scopeToRange(ChannelSet chs, Scope scope, Spot originalBeginSpot)
    {
      var rst = new Dictionary<int, Tuple<int, int>>();
      if ((chs?.Count ?? 0) > 0 && (scope?.Valid == true))
      {
        var adjustBaseIndex = false;
        var inclusion = true;

        if (originalBeginSpot.valid() && originalBeginSpot.in_(scope))
        {
          adjustBaseIndex = true;
          inclusion = false;
        }

        foreach (var ch in chs)
        {
          var indexRange = Core.dataContextScopeToIndexRange(ch, scope, inclusion);
          if (null != indexRange && -1 != indexRange.Item1 && -1 != indexRange.Item2)
          {
            if (adjustBaseIndex)
            {
              int idx = frameIndex(ch, originalBeginSpot);
              if (!INDEX.valid(idx)) idx = 0;
              indexRange = new Tuple<int, int>(idx, indexRange.Item2);
            }
            rst[ch] = indexRange;
          }
        }
      }

      return rst;
    }

    public Scope timeRangeToScope(ChannelSet chs, Time bt, Time et, bool keyConsiderence = true, bool locked = false) => _la.access(timeRangeToScope, chs, bt, et, keyConsiderence, locked);
    public Scope timeRangeToScope(ChannelSet chs, Time bt, Time et, bool keyConsiderence)
    {
      return Core.dataContextTimeRangeToScope(chs, bt, et, keyConsiderence);
    }

    /// <summary>
    /// Static and keyed by a channel operation handle, so it does not go through _la.access.
    /// Returns (key frame index, GoP size, GoP index) as Core wrote them, or null when Core fails.
    /// </summary>
    public static Tuple<int, int, int> keyFrameIndexAndGoPInfoOp(IntPtr pch, int fidx)
    {
      var kidx = -1;
      var gsize = -1;
      var gidx = 0;
      if (false == Core.dataContextChannelOperationKeyIndexAndGoPInfoByIndex(pch, fidx, ref kidx, ref gsize, ref gidx)) return null;
      return new Tuple<int, int, int>(kidx, gsize, gidx);
    }

    /// <summary>
    /// get the lesser index of spot with valid mask
    /// </summary>
    /// <param name="ch"></param>
    /// <param name="oidx"></param>
    /// <param name="midx"></param>
    /// <param name="locked"></param>
    /// <returns></returns>
    public int lesserValidMaskIndex(int ch, int oidx, int midx, bool locked = false) => _la.access(-1, lesserValidMaskIndex, ch, oidx, midx, locked);
    public int lesserValidMaskIndex(int ch, int oidx, int midx)
    {
      return Core.dataContextLesserValidMaskIndex(ch, oidx, midx);
    }

    public int lesserValidMaskIndex(int oidx, int midx, bool locked = false) => _la.access(-1, lesserValidMaskIndex, oidx, midx, locked);
    public int lesserValidMaskIndex(int oidx, int midx)
    {
      return Core.dataContextLesserValidMaskIndex(selected(), oidx, midx);
    }

    public int lesserValidMaskIndex(PrivacyObject obj, Spot spot, bool locked = false) => _la.access(-1, lesserValidMaskIndex, obj, spot, locked);
    public int lesserValidMaskIndex(PrivacyObject obj, Spot spot)
    {
      return lesserValidMaskIndex(selected(), obj, spot);
    }

    public int lesserValidMaskIndex(int ch, PrivacyObject obj, Spot spot, bool locked = false) => _la.access(-1, lesserValidMaskIndex, ch, obj, spot, locked);
    /// <summary>
    /// The object index comes from findFirstIndexOf on the channel's list and the spot becomes a
    /// frame index, which Core receives as the mask index.
    /// </summary>
    public int lesserValidMaskIndex(int ch, PrivacyObject obj, Spot spot)
    {
      var oidx = objects(ch).findFirstIndexOf(obj);
      var fidx = frameIndex(ch, spot);
      return Core.dataContextLesserValidMaskIndex(ch, oidx, fidx);
    }

    public int greaterValidMaskIndex(int ch, int oidx, int midx, bool locked = false) => _la.access(-1, greaterValidMaskIndex, ch, oidx, midx, locked);
    public int greaterValidMaskIndex(int ch, int oidx, int midx)
    {
      return Core.dataContextGreaterValidMaskIndex(ch, oidx, midx);
    }

    public int greaterValidMaskIndex(int oidx, int midx, bool locked = false) => _la.access(-1, greaterValidMaskIndex, oidx, midx, locked);
    public int greaterValidMaskIndex(int oidx, int midx)
    {
      return greaterValidMaskIndex(selected(), oidx, midx);
    }

    public int greaterValidMaskIndex(PrivacyObject obj, Spot spot, bool locked = false) => _la.access(-1, greaterValidMaskIndex, obj, spot, locked);
    public int greaterValidMaskIndex(PrivacyObject obj, Spot spot)
    {
      return greaterValidMaskIndex(selected(), obj, spot);
    }

    public int greaterValidMaskIndex(int ch, PrivacyObject obj, Spot spot, bool locked = false) => _la.access(-1, greaterValidMaskIndex, ch, obj, spot, locked);
    public int greaterValidMaskIndex(int ch, PrivacyObject obj, Spot spot)
    {
      // Same object and spot resolution as the lesser variant.
      var oidx = objects(ch).findFirstIndexOf(obj);
      var fidx = frameIndex(ch, spot);

      return Core.dataContextGreaterValidMaskIndex(ch, oidx, fidx);
    }

    /// <summary>
    /// get the lesser index of spot without valid mask
    /// </summary>
    /// <param name="ch"></param>
    /// <param name="oidx"></param>
    /// <param name="midx"></param>
    /// <param name="locked"></param>
    /// <returns></returns>
    public int lesserEmptyMaskIndex(int ch, int oidx, int midx, bool locked = false) => _la.access(-1, lesserEmptyMaskIndex, ch, oidx, midx, locked);
    public int lesserEmptyMaskIndex(int ch, int oidx, int midx)
    {
      return Core.dataContextLesserEmptyMaskIndex(ch, oidx, midx);
    }

    public int lesserEmptyMaskIndex(int oidx, int midx, bool locked = false) => _la.access(-1, lesserEmptyMaskIndex, oidx, midx, locked);
    public int lesserEmptyMaskIndex(int oidx, int midx)
    {
      return Core.dataContextLesserEmptyMaskIndex(selected(), oidx, midx);
    }

    public int lesserEmptyMaskIndex(int ch, PrivacyObject obj, Spot spot, bool locked = false) => _la.access(-1, lesserEmptyMaskIndex, ch, obj, spot, locked);
    public int lesserEmptyMaskIndex(int ch, PrivacyObject obj, Spot spot)
    {
      // Same object and spot resolution as the valid-mask variants.
      var oidx = objects(ch).findFirstIndexOf(obj);
      var fidx = frameIndex(ch, spot);
      return Core.dataContextLesserEmptyMaskIndex(ch, oidx, fidx);
    }

    public int lesserEmptyMaskIndex(PrivacyObject obj, Spot spot, bool locked = false) => _la.access(-1, lesserEmptyMaskIndex, obj, spot, locked);
    public int lesserEmptyMaskIndex(PrivacyObject obj, Spot spot)
    {
      return lesserEmptyMaskIndex(selected(), obj, spot);
    }

    public int greaterEmptyMaskIndex(int ch, int oidx, int midx, bool locked = false) => _la.access(-1, greaterEmptyMaskIndex, ch, oidx, midx, locked);
    public int greaterEmptyMaskIndex(int ch, int oidx, int midx)
    {
      return Core.dataContextGreaterEmptyMaskIndex(ch, oidx, midx);
    }

    public int greaterEmptyMaskIndex(int oidx, int midx, bool locked = false) => _la.access(-1, greaterEmptyMaskIndex, oidx, midx, locked);
    public int greaterEmptyMaskIndex(int oidx, int midx)
    {
      return Core.dataContextGreaterEmptyMaskIndex(selected(), oidx, midx);
    }

    public int greaterEmptyMaskIndex(int ch, PrivacyObject obj, Spot spot, bool locked = false) => _la.access(-1, greaterEmptyMaskIndex, ch, obj, spot, locked);
    public int greaterEmptyMaskIndex(int ch, PrivacyObject obj, Spot spot)
    {
      // Same resolution as lesserEmptyMaskIndex(ch, obj, spot).
      var oidx = objects(ch).findFirstIndexOf(obj);
      var fidx = frameIndex(ch, spot);

      return Core.dataContextGreaterEmptyMaskIndex(ch, oidx, fidx);
    }

    public int greaterEmptyMaskIndex(PrivacyObject obj, Spot spot, bool locked = false) => _la.access(-1, greaterEmptyMaskIndex, obj, spot, locked);
    public int greaterEmptyMaskIndex(PrivacyObject obj, Spot spot)
    {
      return greaterEmptyMaskIndex(selected(), obj, spot);
    }

    // just wrapping
    public int indexFromTick(int ch, uint tick)
    {
      // No locked overload wraps this pair, unlike most methods here.
      return Core.dataContextIndexFromTick(ch, tick);
    }
    public int indexFromTick(uint tick)
    {
      return Core.dataContextIndexFromTick(selected(), tick);
    }

    public bool Valid
    {
      // Reads the cached set only: false before the first channels() or setChannels call, even if
      // Core already has channels.
      get { return _chs?.IsEmpty == false; }
    }

    /// <summary>
    /// Properties from here on call the locked overloads with true.
    /// </summary>
    public ChannelSet ChannelSet
    {
      get { return channels(true); }
      set { setChannels(value, true); }
    }

    public ChannelSet SetChannelSet
    {
      get { return channelsSet(true); }
      set { setChannelsSet(value, true); }
    }

    public int Selected
    {
      get { return selected(true); }
      set { setSelected(value, true); }
    }

    public bool SpotInclusion
    {
      get { return spotInclusion(true); }
      set { setSpotInclusion(value, true); }
    }

    public bool TickInclusion
    {
      get { return tickInclusion(true); }
      set { setTickInclusion(value, true); }
    }

    public Version MetaDataVersion
    {
      get { return metaDataVersion(true); }
      set { setMetaDataVersion(value, true); }
    }

    public Version UsedAppVersion
    {
      get { return usedAppVersion(true); }
      set { setUsedAppVersion(value, true); }
    }

    public string Magic
    {
      get { return magic(true); }
      set { setMagic(value, true); }
    }

    public int FrameCount
    {
      get
      {
        return frameCount(true);
      }
    }

    public FRAME_TYPE FirstFrameType
    {
      get
      {
        // Core's int frame type is cast straight to FRAME_TYPE.
        return (FRAME_TYPE)firstFrameType(true);
      }
    }

    public FRAME_TYPE LastFrameType
    {
      get
      {
        return (FRAME_TYPE)lastFrameType(true);
      }
    }

    public int LastFrameIndex
    {
      get
      {
        return lastFrameIndex(true);
      }
    }

    public Spot FirstSpot
    {
      get
      {
        return firstSpot(true);
      }
    }

    public uint FirstTick
    {
      get
      {
        // uint.MaxValue when there is no first spot.
        return firstSpot(true)?.Tick ?? uint.MaxValue;
      }
    }

    public Spot LastSpot
    {
      get
      {
        return lastSpot(true);
      }
    }

    public uint LastTick
    {
      get
      {
        // uint.MaxValue when there is no last spot.
        return lastSpot(true)?.Tick ?? uint.MaxValue;
      }
    }

    public uint TickAmount
    {
      get
      {
        return tickAmount(true);
      }
    }

    public bool Reversed
    {
      get { return reversed(true); }
      set { setReversed(value, true); }
    }

    public Dictionary<int, bool> ReversedMap
    {
      get { return reversedMap(true); }
      set { setReversedMap(value, true); }
    }

    public int OperatingObjectIndex
    {
      get { return operatingObjectIndex(true); }
      set { setOperatingObjectIndex(value, true); }
    }

    public List<PrivacyObject> CurrentObjects
    {
      get
      {
        return currentObjects(true);
      }
    }

    public PrivacyObject SelectedObject
    {
      get
      {
        return selectedObject(true);
      }
      set
      {
        // Setting this passes updateBound true, so _fnSetSelectedObject runs whenever the
        // selection actually changes.
        setSelectedObject(value, true, true);
      }
    }
    public Func<PrivacyObject, bool> FnSetSelectedObject
    {
      get { return _fnSetSelectedObject; }
      set { _fnSetSelectedObject = value; }
    }

    public Func<PrivacyObject, bool> FnSetTrackingObject
    {
      get { return _fnSetTrackingObject; }
      set { _fnSetTrackingObject = value; }
    }

    public bool ContainsPrivacyInfo
    {
      get
      {
        return containsPrivacyInfo(true);
      }
    }

    public PrivacyObject selectedObject(bool locked = false) => _la.access(selectedObject, locked);
    public PrivacyObject selectedObject() => selectedObject(selected());

    public PrivacyObject selectedObject(int camera, bool locked = false) => _la.access(selectedObject, camera, locked);
    /// <summary>
    /// Null when nothing has been selected on that channel.
    /// </summary>
    public PrivacyObject selectedObject(int camera)
    {
      if (false == camera.in_(_selectedObjects)) return null;
      return _selectedObjects.at(camera);
    }

    public void setSelectedObject(PrivacyObject obj, bool updateBound, bool locked = false) => _la.access(true, setSelectedObject, obj, updateBound, locked);
    /// <summary>
    /// Uses the selected channel; updateBound defaults to false, so the callback does not run.
    /// </summary>
    public void setSelectedObject(PrivacyObject obj, bool updateBound = false) => setSelectedObject(selected(), obj, updateBound);

    public void setSelectedObject(int camera, PrivacyObject obj, bool updateBound, bool locked = false) => _la.access(true, setSelectedObject, camera, obj, updateBound, locked);
    /// <summary>
    /// Finds obj in the channel's list with findFirstIndexOf and stores the list's entry rather
    /// than obj; the stored value changes, and the callback runs, only when that entry differs from
    /// the current selection. The callback receives obj.
    /// </summary>
    public void setSelectedObject(int camera, PrivacyObject obj, bool updateBound = false)
    {
      var objs = objects(camera);
      var oidx = objs.findFirstIndexOf(obj);
      var selected = selectedObject(camera);
      var so = objs.at(oidx);
      if (false == selected.equals(so))
      {
        _selectedObjects.setAt(camera, so);

        if (updateBound)
        {
          _fnSetSelectedObject.invoke(obj);
        }
      }
    }

    /// <summary>
    /// The channel's tracking list, or null before setTrackingObject created one.
    /// </summary>
    public List<PrivacyObject> trackingObjects(int camera, PrivacyObject obj)
    {
      if (false == _trackingObjects.contains(camera)) return null;
      return _trackingObjects.at(camera);
    }

    /// <summary>
    /// Acts only when obj is found in the channel's list and equals that entry; the channel's list
    /// is created on first use. true adds the entry if absent and false removes it if present, so
    /// this method never puts one object in a list twice.
    /// </summary>
    public void setTrackingObject(int camera, PrivacyObject obj, bool value, bool updateBound = false)
    {
      var objs = objects(camera);
      var oidx = objs.findFirstIndexOf(obj);
      if (sdk.INDEX.valid(oidx, objs.count()))
      {
        var so = objs.at(oidx);
        if (so.equals(obj))
        {
          if (false == _trackingObjects.contains(camera))
          {
            _trackingObjects.setAt(camera, new List<PrivacyObject>());
          }

          if (_trackingObjects.contains(camera))
          {
            var trackings = _trackingObjects.at(camera);

            if (value)
            {
              if (false == so.in_(trackings))
              {
                so.addTo(trackings);
              }
            }
            else
            {
              if (so.in_(trackings))
              {
                so.removeFrom(trackings);
              }
            }
          }
        }
      }
    }

    public bool containsPrivacyInfo(bool locked = false) => _la.access(containsPrivacyInfo, locked);
    /// <summary>
    /// True when any channel in the current set is reversed; otherwise true when any of those
    /// channels holds at least one object. reversedMap() asks Core about every channel.
    /// </summary>
    public bool containsPrivacyInfo()
    {
      var ret = false;
      var cameras = channels();

      if (reversedMap().Any(kv => (kv.Value && kv.Key.in_(cameras))))
      {// already exists
        ret = true;
      }
      else
      {
        ret = cameras.Any(cam => objects(cam).count() > 0);
      }

      return ret;
    }
    public bool containsPrivacyInfo(ChannelSet cameras, bool locked = false) => _la.access(containsPrivacyInfo, cameras, locked);
    /// <summary>
    /// Same test over the given channels; reversedMap() still walks the whole current set and only
    /// entries in cameras count.
    /// </summary>
    public bool containsPrivacyInfo(ChannelSet cameras)
    {
      var ret = false;

      if (reversedMap().Any(kv => (kv.Value && kv.Key.in_(cameras))))
      {// already exists
        ret = true;
      }
      else
      {
        ret = cameras.Any(cam => objects(cam).count() > 0);
      }

      return ret;
    }
    public bool containsPrivacyMask(ChannelSet cameras, Scope scope, Spot originalBeginSpot, bool locked = false) => _la.access(containsPrivacyMask, cameras, scope, originalBeginSpot, locked);
    /// <summary>
    /// A reversed channel gives true at once. Otherwise each channel's range from scopeToRange is
    /// scanned object by object and index by index with mask(obj, midx), and the first valid
    /// rectangle sets res; each callback returns false once res is true. An empty range dictionary
    /// leaves res false.
    /// </summary>
    public bool containsPrivacyMask(ChannelSet cameras, Scope scope, Spot originalBeginSpot)
    {
      bool res = false;

      if (reversedMap().Any(kv => (kv.Value && kv.Key.in_(cameras))))
      {// already exists
        res = true;
      }
      else
      {
        var ranges = scopeToRange(cameras, scope, originalBeginSpot);
        if (ranges == null)
        { // if cannot buildup ranges from scope information from analytics.
        }
        else
        {
          ranges.foreach_((kv) =>
          {
            var objs = objects(kv.Key);
            if (objs == null)
            {
              // A ranged channel without an object list adds nothing.
              return !res;
            }
            objs.foreach_((obj) =>
            {
              // addRange builds the indices from the range's start and end frame indices, which
              // double as mask indices for mask(obj, midx).
              new List<int>().addRange(kv.Value.Item1, kv.Value.Item2)?.foreach_((midx) =>
              {
                var rect = mask(obj, midx);
                if(true == (res = rect?.isValid()??false))
                {
                  return false;
                }
                return true;
              });
              return !res;
            });
            return !res;
          });
        }
      }

      return res;
    }
  }
}

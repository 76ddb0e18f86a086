/*
 * Reorders timestamped items into a steady stream: Put stores each item in a sorted list keyed by
 * its timestamp, and Get hands items out one consecutive key at a time. Playback starts only after
 * a set number of Get calls have found data waiting. It then begins at the smallest stored key and
 * moves forward by exactly one per Get, whether or not that key arrived. One lock guards all
 * state, and a reset event wakes a timed Get once Put supplies the key it needs. Too many misses
 * in a row drop everything and restart the startup delay.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace LanteVio.Media
{
    public class StaticJitterBuffer<T> : IJitterBuffer<T>
    {
        private readonly object _Lock = new object();

        /// <summary>
        /// Counts the Get calls still to refuse, while data is present, before playback starts; it
        /// is reloaded from _Delay after each recalibration.
        /// </summary>
        private int _RemainingDelay;

        private readonly int _Delay;
        private readonly int _MaxSize;

        /// <summary>
        /// Counts consecutive Get calls that found no item at _Pos.
        /// </summary>
        private int _Missed;

        /// <summary>
        /// Key the next Get returns; Int64.MinValue means playback has not started or was reset.
        /// </summary>
        private long _Pos;
        private SortedList<long, T> _Data;

        /// <summary>
        /// Set when the item at _Pos is present, or before start when any item is present.
        /// </summary>
        private readonly ManualResetEvent _HasData = new ManualResetEvent(false);

        private bool _PulledData;

        private readonly bool _Silent;

        private int _MaxMissedBeforeRecalibration;

        public StaticJitterBuffer(int delay, int maxSize, int maxMissedBeforeRecalibration = 10, bool silent = false)
        {
            _Silent = silent;

            if (maxSize < 1)
                throw new ArgumentOutOfRangeException("maxSize");
            _RemainingDelay = delay;
            _Delay = delay;

            _MaxMissedBeforeRecalibration = maxMissedBeforeRecalibration;

            _Pos = Int64.MinValue;
            _MaxSize = maxSize;


            _Data = new SortedList<long, T>(maxSize);
        }
        /// <summary>
        /// When a timestamp is more than twice maxSize away from the reference key, every stored
        /// key and the play position are shifted so the reference sits just before the new
        /// timestamp. Example: with maxSize 10, highest key 100 and new timestamp 5000, the gap of
        /// 4900 exceeds 20, so diff becomes 4899, key 100 moves to 4999 and 5000 follows it
        /// directly. A reference of Int64.MinValue skips the check.
        /// </summary>
        void CorrectTimeStampJump(long timeStamp, long maxPos)
        {
            if (maxPos == Int64.MinValue)
                return;

            long diff = timeStamp - maxPos;
            if (Math.Abs(diff) <= _MaxSize * 2)
                return;

            if (!_Silent)
                Console.WriteLine(String.Format("JitterBuffer Jumping: from={0} to={1}", maxPos, timeStamp));

            diff = timeStamp - maxPos - 1;

            // The list is rebuilt because SortedList keys can't be changed in place.
            var newData = new SortedList<long, T>(_Data.Capacity);
            foreach (var pair in _Data)
            {
                newData.Add(pair.Key + diff, pair.Value);
            }
            _Data.Clear();
            _Data = newData;

            if (_Pos != Int64.MinValue)
                _Pos += diff;
        }
        void CorrectTimeStampJump(long timeStamp)
        {
            // The first pass compares against the highest stored key and the second against the
            // play position, which can lag far behind the stored keys.
            CorrectTimeStampJump(timeStamp, GetMaxPos());
            CorrectTimeStampJump(timeStamp, _Pos);
        }
        public void Put(T data, long timeStamp)
        {
            lock (_Lock)
            {
                CorrectTimeStampJump(timeStamp);

                // Once more than maxSize items are held, one Get runs before adding. It moves the
                // play position forward and discards what falls behind it, or before start it only
                // uses up one delay step.
                if (_Data.Count > _MaxSize)
                {
                    this.Get(out var dropped);
                    if (_PulledData && !_Silent)
                    {
                        string keys = "";
                        foreach (var key in _Data.Keys)
                            keys += key.ToString() + " ";
                        Console.WriteLine(String.Format("jitter buffer overflow after start! {0}: {1}", _Pos, keys));
                    }
                }

                // A timestamp already present keeps its first item, and the duplicate is dropped.
                if (!_Data.ContainsKey(timeStamp))
                    _Data.Add(timeStamp, data);
                
                if (HasData)
                    _HasData.Set();
            }
        }
        private long GetMinPos()
        {
            if (_Data.Count <= 0)
                return Int64.MaxValue;
            return _Data.Keys[0];
        }
        private long GetMaxPos()
        {
            if (_Data.Count <= 0)
                return Int64.MinValue;
            return _Data.Keys[_Data.Keys.Count - 1];
        }
        /// <summary>
        /// Removes items with keys below _Pos, whose slots have already been played or skipped;
        /// while _Pos is Int64.MinValue nothing is below it.
        /// </summary>
        private void DeleteOldEntries()
        {
            if (_Data.Count == 0)
                return;

            var delete = new List<long>();

            foreach (var pair in _Data)
            {
                if (pair.Key < _Pos)
                    delete.Add(pair.Key);
            }

            foreach (var key in delete)
            {
                _Data.Remove(key);
            }
        }
        /// <summary>
        /// Returns true with the item at the current position. It returns false with default(T) for
        /// an empty buffer, a startup-delay step or a missing slot. A nonzero timeout waits that
        /// many milliseconds for the slot to arrive.
        /// </summary>
        public bool Get(out T data, int timeout)
        {
            lock (_Lock)
            {
                _PulledData = true;
                if (_Pos == Int64.MinValue)
                {
                    if (_Data.Count == 0)
                    {
                        data = default(T);
                        return false;
                    }
                    // Example: with delay 3, the first three calls that find data return false,
                    // and the fourth starts at the smallest key.
                    if (_RemainingDelay == 0)
                        _Pos = GetMinPos();
                    else
                    {
                        _RemainingDelay--;
                        data = default(T);
                        return false;
                    }
                }
                if (timeout != 0 && !HasData)
                {
                    // The lock is released during the wait so Put can add the item and set the
                    // event. It is re-entered in finally, so the rest still runs under the lock
                    // even if the wait throws.
                    Monitor.Exit(_Lock);
                    try
                    {
                        _HasData.WaitOne(timeout);
                    }
                    finally
                    {
                        Monitor.Enter(_Lock);
                    }
                }

                bool foundData = _Data.TryGetValue(_Pos, out data);

                _Missed = foundData ? 0 : _Missed + 1;
                // Example: with the default of 10, ten misses in a row clear all data and return
                // to the startup delay, so a stream that restarts at unrelated keys is picked up
                // again.
                if (_Missed >= _MaxMissedBeforeRecalibration)
                {
                    _Pos = Int64.MinValue;
                    _Missed = 0;
                    _RemainingDelay = _Delay;
                    _Data.Clear();
                }
                else
                {
                    // The position advances by one even after a hit, so keys are expected to step
                    // by one per item.
                    _Pos++;
                    DeleteOldEntries();
                }

                // Resetting here makes the next timed Get wait until Put supplies the new
                // position.
                if (!HasData)
                    _HasData.Reset();

                return foundData;
            }
        }
        public bool Get(out T data)
        {
            return Get(out data, 0);
        }
        #region Properties
        /// <summary>
        /// Before start this is true if anything is stored; afterwards it is true only if the exact
        /// next key is present. Reading it also discards stale items.
        /// </summary>
        public bool HasData
        {
            get
            {
                lock (_Lock)
                {
                    DeleteOldEntries();

                    if (_Pos == Int64.MinValue)
                        return _Data.Count > 0;
                    else
                        return _Data.ContainsKey(_Pos);
                }
            }
        }
        public bool HasAnyData
        {
            get
            {
                lock (_Lock)
                {
                    DeleteOldEntries();

                    return _Data.Count > 0;
                }
            }
        }
        public int TotalDataCount
        {
            get
            {
                lock (_Lock)
                    return _Data.Count;
            }
        }

        #endregion
    }
}

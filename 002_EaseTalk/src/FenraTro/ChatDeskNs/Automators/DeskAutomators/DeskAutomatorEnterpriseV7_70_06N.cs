/*
 * Replaces the enterprise visibility check with point sampling and never consults the base result.
 * While the enterprise window is visible, it builds three points along one row near the top of the
 * desk's root rectangle and takes the process id under each point. It then asks WinApi.is_on_top
 * about that id for the desk handle, stopping at the first hit. The desk-to-root offset is
 * measured once and kept, and each id's answer is kept in _cache. Any exception is logged and
 * gives null.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;

using ErenLib;
using static WinApi;
using EaseTalkClientServerShare;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
    /// <summary>
    /// 企业聊天窗口 V7.70.06 
    /// 解决企业特有的bug
    /// </summary>
    class DeskAutomatorEnterpriseV7_70_06N : DeskAutomatorEnterpriseV7_70_00N
    {
        #region 属性  

        /// <summary>
        /// Offset from the root rectangle's top down to the desk window's top; null or 0 means it
        /// still has to be measured.
        /// </summary>
        private int? _deskToRootHeight;

        private Rectangle _cacheRec;
  
        private System.Collections.Generic.List<Point> _cachePoint;

        /// <summary>
        /// Keyed by process id, holding the is_on_top answer for the desk handle.
        /// </summary>
        private ErenLib.Collection.Cache<int,bool> _cache;
        #endregion

        #region 构造
        public DeskAutomatorEnterpriseV7_70_06N(HwndInfo desk, string startupExePath, HwndInfo ent, ChatDesk owner)
            : base(desk, startupExePath, ent, owner)
        {
            // Starting at null makes the first GetDeskToRootHeight call measure the offset.
            _deskToRootHeight = null;
            _cache= new ErenLib.Collection.Cache<int, bool>(1000, 10000);
        }
        #endregion

        #region 判断沟通窗口相关

        #region 工具
        /// <summary>
        /// Reads the root rectangle and the desk rectangle twice in a row and keeps the difference
        /// of their tops only if both pairs match, so a window in motion is not measured. For
        /// example, root top 100 and desk top 160 give 60. A measured 0 counts as unmeasured and is
        /// redone on every call. If no attempt matches and nothing was stored before, .Value
        /// throws, and the catch in GetIsDeskVisible logs it and returns null.
        /// </summary>
        private int GetDeskToRootHeight()
        {
            if (!_deskToRootHeight.HasValue || _deskToRootHeight == 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    Rectangle srl = _desk.RootRect;
                    Rectangle srh = WinApi.GetRectangle(_deskHwnd.Handle);

                    Rectangle srl2 = _desk.RootRect;
                    Rectangle srh2 = WinApi.GetRectangle(_deskHwnd.Handle);

                    if (srl == srl2 && srh == srh2)
                    {
                        _deskToRootHeight = srh.Top - srl.Top;
                        break;
                    }
                  
                    // Sleeps only after a mismatch, so three failed attempts block for about 900
                    // ms.
                    Thread.Sleep(300);
                }
            }

            return _deskToRootHeight.Value;
        }

        /// <summary>
        /// 生成沟通窗口 3个点
        /// </summary>
        /// <returns></returns>
        private List<Point> GetPointSet()
        {
            if (_cachePoint != null && _cacheRec.Equals(_desk.RootRect)) 
                return _cachePoint;

            _cacheRec = _desk.RootRect;

            List<Point> getPoints = new List<Point>();
            var startMargin = 5;
            // With width 1000, (800 - 10) / 2 = 395, so the X values are Left+5, Left+400 and
            // Left+795, spread across the left 80% of the width.
            var columnWitdh = (int)((_cacheRec.Width * 0.8 - startMargin * 2) / 2);
            // All three points share this Y: 5 pixels below the desk window's top, found as the
            // root top plus the measured offset.
            var columnY = startMargin + _cacheRec.Top + GetDeskToRootHeight();

            for (int i = 0; i < 3; i++)
            {
                Point point = default(Point);
                point.X = startMargin + i * columnWitdh + _cacheRec.Left;
                point.Y = columnY;

                getPoints.Add(point);
            }

            return getPoints;
        }

        private bool Cache_is_on_top(int v)
        {
            bool b = false;
            // On a miss it calls WinApi.is_on_top and stores the result, so later probes of the
            // same id skip the native call.
            if (!_cache.TryGetValue(v,out b, false))
            {
                b = WinApi.is_on_top(_deskHwnd.Handle, v);
                _cache[v] = b;
            }
            return b;
        }
        #endregion

        #region 接口实现
        /// <summary>
        /// 点 测试 覆盖式中 是否有符合预期的情况
        /// 企业聊天窗口的overrite判断 
        /// </summary>
        /// <returns></returns>
        public override bool? GetIsDeskVisible()
        {
            // Stays null when the enterprise window is not visible or an exception is caught.
            bool? getRs=null;
            try
            {
                if (WinApi.IsVisible(EnterpriseHwnd.Handle) == true)
                {
                    List<Point> points = GetPointSet();

                    foreach (var point in points)
                    {
                        int v = WinApi.GetPidFromPoint(point);
                        // A pid of 0 is skipped without calling Cache_is_on_top.
                        if(v!=0 && Cache_is_on_top(v))
                        {
                            getRs = true;
                            break;
                        }
                    }
                   
                    // The enterprise window is visible but no sampled point matched, so the result
                    // is false, not null.
                    if(getRs!=true)getRs= false;
                }
            }
            catch(Exception exp)
            {
                Log.Exception(exp,"覆盖绘制窗口  非法计算 ","DllImport 散了架",100);
            }

            return getRs;
            
        }
        #endregion
        #endregion
    }
}

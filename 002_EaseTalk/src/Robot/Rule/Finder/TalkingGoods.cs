/*
 * Holds one product that appeared in a chat: its id, catalog entries, title and the time it
 * appeared. ChatContext matches rule keywords against GId by exact equality, against GoodsCatalog
 * by list-element equality and against GoodsTitle by substring.
 */
using EaseTalkClientServerShare.Entity;
using ErenLib;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xceed.Wpf.Toolkit;

namespace EaseTalk.Robot.Rule.Finder
{
    class TalkingGoods
    {

        /// <summary>
        /// Setters are private, so these values are fixed once the constructor has run.
        /// </summary>
        public string GId { [MethodImplAttribute(MethodImplOptions.NoInlining)]get; [MethodImplAttribute(MethodImplOptions.NoInlining)]private set; }
        public List<string> GoodsCatalog { [MethodImplAttribute(MethodImplOptions.NoInlining)]get; [MethodImplAttribute(MethodImplOptions.NoInlining)]private set; }
        public string GoodsTitle { [MethodImplAttribute(MethodImplOptions.NoInlining)]get; [MethodImplAttribute(MethodImplOptions.NoInlining)]private set; }
        public DateTime AppearTime { [MethodImplAttribute(MethodImplOptions.NoInlining)]get; [MethodImplAttribute(MethodImplOptions.NoInlining)]private set; }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public TalkingGoods(string GId, List<string> GoodsCatalog, string GoodsTitle, DateTime AppearTime)
        {

            // Parameters share the property names, so "this." is needed to assign the properties
            // rather than the parameters.
            this.GId = GId;
            // The caller's list is stored by reference, so later changes to it by the caller show
            // through this property.
            this.GoodsCatalog = GoodsCatalog;
            this.GoodsTitle = GoodsTitle;
            this.AppearTime = AppearTime;
        }
    }
}

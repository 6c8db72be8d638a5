/*
 * Caches trade rates per trade id in a process-wide dictionary. A miss with a session key
 * downloads and stores only non-null results, so a failed download is retried next call. The
 * keyless overload only reads the cache.
 */
using ErenLib.Extensions;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EaseTalk.AssistWindow.Widget.Right.Order.Data {
	class TradeRateManager {
		static ConcurrentDictionary<long, List<Top.Api.Domain.TradeRate>> _cache = new ConcurrentDictionary<long, List<Top.Api.Domain.TradeRate>>();
		public static List<Top.Api.Domain.TradeRate> GetByTid(string sessionkey, long tid) {
			List<Top.Api.Domain.TradeRate> rates = _cache.xTryGetValue<long, List<Top.Api.Domain.TradeRate>>(tid);
			if (rates == null) {
				rates = EaseTalk.TopApi.TradeNs.TraderatesGet.Down(sessionkey, tid);
				// Concurrent misses for one tid may each download, and the indexer keeps the last.
				if (rates != null)
					_cache[tid] = rates;
			}
			return rates;
		}
		internal static List<Top.Api.Domain.TradeRate> GetByTid(long tid) {
			return _cache.xTryGetValue<long, List<Top.Api.Domain.TradeRate>>(tid);
		}
	}
}

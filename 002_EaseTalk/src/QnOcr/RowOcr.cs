/*
 * Pools Tesseract OCR engines for two language models and reads one text line from a bitmap.
 * ChiSimRowOcr and EngRowOcr each fill a static queue with a fixed number of instances in their
 * static constructors. Callers take an instance with WaitForQueue, which blocks while the queue is
 * empty, and call Process on it. They return it with Dispose, which re-enqueues the instance and
 * wakes a blocked taker. Each instance owns its own TesseractEngine, created by the RowOcr base
 * constructor from data under RowOcrHelper.Dir.
 */
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using Tesseract;

namespace EaseTalk.QnOcr
{
	internal partial class ChiSimRowOcr : RowOcr, IDisposable
	{
		static readonly int MaxCount;
		/// <summary>
		/// Holds the idle instances; an instance is absent from it while a caller is using it.
		/// </summary>
		static System.Collections.Concurrent.ConcurrentQueue<ChiSimRowOcr> _connQueue;
		/// <summary>
		/// Dispose sets this event after returning an instance; WaitForQueue blocks on it when
		/// nothing is idle.
		/// </summary>
		static System.Threading.ManualResetEventSlim _waiter;
		static object _synobj;
		public static ChiSimRowOcr WaitForQueue()
		{
			ChiSimRowOcr conn = null;
			// Only one taker at a time gets past this lock, so the reset, look and wait sequence
			// is never interleaved with another taker's; other takers wait on the lock instead.
			lock (_synobj)
			{
				// After every wake the queue is checked again rather than assuming an instance is
				// there.
				while (conn == null)
				{
					// Reset before the look, so an engine returned after it still wakes the wait.
					_waiter.Reset();
					conn = GetFromQueue();
					if (conn == null)
					{
						_waiter.Wait();
					}
				}
			}
			return conn;
		}

		/// <summary>
		/// Empty on purpose: calling any static member runs the static constructor first, so
		/// calling this builds the whole pool up front rather than on first use.
		/// </summary>
		public static void Init()
		{
		}

		static ChiSimRowOcr()
		{
			// Clamps the pool to 4..8 instances, e.g. 2 processors give 4, 6 give 6, 16 give 8.
			MaxCount = Math.Max(4, Math.Min(8, Environment.ProcessorCount));
			_connQueue = new System.Collections.Concurrent.ConcurrentQueue<ChiSimRowOcr>();
			_waiter = new System.Threading.ManualResetEventSlim();
			_synobj = new object();
			for (int i = 0; i < MaxCount; i++)
			{
				var rower = new ChiSimRowOcr();
				_connQueue.Enqueue(rower);
			}
		}
		private static ChiSimRowOcr GetFromQueue()
		{
			ChiSimRowOcr rower = null;
			// TryDequeue can fail if another thread emptied the queue after the Count check, so it
			// retries; null comes back only once the queue is seen empty.
			while (_connQueue.Count > 0)
			{
				if (_connQueue.TryDequeue(out rower))
				{
					break;
				}
				else
				{
					rower = null;
					continue;
				}
			}
			return rower;
		}

		/// <summary>
		/// Does not release the engine; it puts this instance back into the pool, so a using block
		/// around a WaitForQueue result hands it back automatically.
		/// </summary>
		public void Dispose()
		{
			_connQueue.Enqueue(this);
			_waiter.Set();
		}
	}

	internal partial class EngRowOcr : RowOcr, IDisposable
	{
		
		static readonly int MaxCount;
		static System.Collections.Concurrent.ConcurrentQueue<EngRowOcr> _connQueue;
		static System.Threading.ManualResetEventSlim _waiter;
		static object _synobj;
		public static EngRowOcr WaitForQueue()
		{
			EngRowOcr conn = null;
			lock (_synobj)
			{
				while (conn == null)
				{
					// Reset before the look, so an engine returned after it still wakes the wait.
					_waiter.Reset();
					conn = GetFromQueue();
					if (conn == null)
					{
						_waiter.Wait();
					}
				}
			}
			return conn;
		}

		public static void Init()
		{
		}

		static EngRowOcr()
		{
			// Clamps this pool to 2..4 instances, e.g. 1 processor gives 2, 3 give 3, 8 give 4.
			MaxCount = Math.Max(2, Math.Min(4, Environment.ProcessorCount));
			_connQueue = new System.Collections.Concurrent.ConcurrentQueue<EngRowOcr>();
			_waiter = new System.Threading.ManualResetEventSlim();
			_synobj = new object();
			for (int i = 0; i < MaxCount; i++)
			{
				var rower = new EngRowOcr();
				_connQueue.Enqueue(rower);
			}
		}
		private static EngRowOcr GetFromQueue()
		{
			EngRowOcr rower = null;
			while (_connQueue.Count > 0)
			{
				if (_connQueue.TryDequeue(out rower))
				{
					break;
				}
				else
				{
					rower = null;
					continue;
				}
			}
			return rower;
		}

		public void Dispose()
		{
			_connQueue.Enqueue(this);
			_waiter.Set();
		}
	}

	internal static class RowOcrHelper
	{
		/// <summary>
		/// Folder of trained data, resolved against the executable's startup path; also the data
		/// path every engine is created with.
		/// </summary>
		public static string Dir = ErenLib.Extensions.PathEx.StartUpPathOfExe + "\\Dep\\TesseractOata";
		public static string ChiSimDataFileMark = "chi_sim";
		public static string ChiSimDataFileName = System.IO.Path.Combine(Dir, ChiSimDataFileMark);
		public static string ChiSimDataFileNameExt = ChiSimDataFileName + ".traineddata";
		public static string EngDataFileMark = ("eng");
		public static string EngDataFileName = System.IO.Path.Combine(Dir, EngDataFileMark);
		public static string EngDataFileNameExt = EngDataFileName + ".traineddata";
	}

	internal abstract class RowOcr
	{
		public const int MaxThread = 8;
		protected TesseractEngine _engine;
		public RowOcr(string lang)
		{
			// LstmOnly restricts recognition to the LSTM engine, and lang must name a .traineddata
			// file in Dir.
			_engine = new TesseractEngine(RowOcrHelper.Dir, lang, EngineMode.LstmOnly);
		}
		/// <summary>
		/// Pooled instances stay referenced by the static queue, so this finalizer normally runs
		/// only when the process ends.
		/// </summary>
		~RowOcr()
		{
			if (_engine != null && !_engine.IsDisposed)
				_engine.Dispose();
		}

		/// <summary>
		/// RawLine makes Tesseract treat the whole bitmap as a single text line with no layout
		/// analysis. The result carries the full text, the mean confidence and a per-symbol list.
		/// </summary>
		public OcrResult Process(Bitmap image)
		{
			var start = DateTime.Now;
			OcrResult ocrResult = new OcrResult();
			List<OcrSymbolResult> symbols = new List<OcrSymbolResult>();
			using (var page = _engine.Process(image, PageSegMode.RawLine))
			{
				ocrResult.Text = page.GetText();
				ocrResult.MeanConfidence = page.GetMeanConfidence();
				using (var iterator = page.GetIterator())
				{
					iterator.Begin();
					do
					{
						OcrSymbolResult ocrSymbolResult = new OcrSymbolResult();
						ocrSymbolResult.Text = iterator.GetText(PageIteratorLevel.Symbol);
						// Adds a line break after the last symbol of each word, so joining all
						// symbol texts yields one word per line.
						if (iterator.IsAtFinalOf(PageIteratorLevel.Word, PageIteratorLevel.Symbol))
						{
							ocrSymbolResult.Text += "\r\n";
						}
						ocrSymbolResult.Confidence = iterator.GetConfidence(PageIteratorLevel.Symbol);
						// Region is set only when Tesseract reports a box; otherwise it keeps
						// OcrSymbolResult's default.
						if (iterator.TryGetBoundingBox(PageIteratorLevel.Symbol, out var rect))
						{
							ocrSymbolResult.Region = new ImageRegion(rect);
						}
						symbols.Add(ocrSymbolResult);

					}
					while (iterator.Next(PageIteratorLevel.Symbol));
				}
			}
			ocrResult.Symbols = symbols;
			// Wall-clock time for recognition plus symbol iteration.
			ocrResult.TimeElapseMs = (DateTime.Now - start).TotalMilliseconds;
			return ocrResult;
		}
	}
}

/*
 * Plain field-only holders: a result with text, mean confidence, elapsed milliseconds and
 * per-symbol entries, each pairing a region, text and confidence.
 */
using System.Collections.Generic;

namespace EaseTalk.QnOcr
{
    public class OcrResult
    {
        public string Text;
        public double MeanConfidence;
        public double TimeElapseMs;
        public List<OcrSymbolResult> Symbols;
    }

    public class OcrSymbolResult{
        public ImageRegion Region;
        public string Text;
        public double Confidence;
    }

}

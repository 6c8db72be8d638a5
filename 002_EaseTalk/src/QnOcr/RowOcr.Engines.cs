namespace EaseTalk.QnOcr
{
	internal partial class ChiSimRowOcr
	{
		/// <summary>A simplified-Chinese engine (chi_sim.traineddata in RowOcrHelper.Dir).</summary>
		private ChiSimRowOcr() : base(RowOcrHelper.ChiSimDataFileMark)
		{
		}
	}

	internal partial class EngRowOcr
	{
		/// <summary>An English engine (eng.traineddata in RowOcrHelper.Dir).</summary>
		private EngRowOcr() : base(RowOcrHelper.EngDataFileMark)
		{
		}
	}
}

/*
 * Pairs a result image with the path items from a manual run. It holds the given references as
 * passed, without copying them.
 */
using OpenCvSharp;
using System.Collections.Generic;
using WeldingCommon.Vision.WeldingObjectGenerator;
using WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary;

namespace WeldingCommon.Data
{
	public class UpdateManualRunResult
	{
		public Mat ResultImage { get; }
		public List<PathItem> PathItemList { get; }

		public UpdateManualRunResult(Mat resultImage, List<PathItem> pathitems)
		{
			this.ResultImage = resultImage;
			this.PathItemList = pathitems;
		}
	}
}

/*
 * Pattern finder for one machine type that meets the IPatternFinder and IDisposable contracts with
 * fixed answers and keeps no state. The constructor ignores its PatternInfo, file operations
 * report 0 without touching any file, and every query returns an empty path, a new default object
 * or null. Setters therefore have no effect on later getters or finds.
 */
using System;
using System.Drawing;
using VisionCommon;

namespace WeldingCommon.Vision.Pattern
{
    public class MachinePattern_C : PatternBase, IPatternFinder, IDisposable
    {
        // 파일 확장자는 6자 이내로 설정 필요.
        public string FILE_EXT_PATTERN { get; set; } = ".mpC";

        public MachinePattern_C(PatternInfo patternInfo)
        {
        }

        public string GetPatternFilePath()
        {
            return "";
        }

        public int Load()
        {
            return 0;
        }

        public int Save()
        {
            return 0;
        }

        public int Create()
        {
            return 0;
        }

        public int Remove()
        {
            return 0;
        }

        public ROI GetFindROI()
        {
            return new ROI();
        }

        /// <summary>
        /// The ROI is discarded, so GetFindROI still returns a fresh default ROI afterwards.
        /// </summary>
        public int SetFindROI(ROI findRoi)
        {
            return 0;
        }

        /// <summary>
        /// Returns null, so callers that read run parameters must handle having none.
        /// </summary>
        public IRunParam GetRunParam()
        {
            return null;
        }

        public int SetRunParam(IRunParam runParam)
        {
            return 0;
        }

        /// <summary>
        /// Both Find overloads ignore the image and ROI and return a new default PatternResult, the
        /// same kind of value GetNotFoundPatternResult gives.
        /// </summary>
        public PatternResult Find(object image)
        {
            return new PatternResult();
        }

        public PatternResult Find(object image, ROI findRoi)
        {
            return new PatternResult();
        }

        public PatternResult GetNotFoundPatternResult()
        {
            return new PatternResult();
        }

        /// <summary>
        /// Returns a new plain object on each call, so no two calls return the same tool.
        /// </summary>
        public object GetTool()
        {
            return new object();
        }

        public void Draw(PatternResult patternResult, ICameraDisplay cameraDisplay, bool isFixturePattern = false)
        {
        }

        /// <summary>
        /// Returns null, so callers must handle having no thumbnail.
        /// </summary>
        public Bitmap GetThumbnail()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}

using WeldingCommon;
using System.Collections.Generic;
using VisionCommon;
using VisionAligner;

namespace LorvoRix.Vision.Aligner
{
    /// <summary>
    /// Custom노드 생성법
    /// 1. AlignMode를 상속받는다
    /// 2. 기본 생성자를 생성하고, 생성자에 AlignInfo를 인자로 전달받는다.
    /// 3. base.{함수} 와 같은 방법으로 상위 부모 클래스에 있는 기능을 활용할 수 있다.
    /// </summary>
    public class MachineAlign_B : AlignMode
    {
        /// <summary>
        /// The AlignInfo is passed straight to AlignMode, which keeps it. This class holds no state
        /// of its own.
        /// </summary>
        public MachineAlign_B(VisionCommon.AlignInfo alignInfo) : base(alignInfo)
        { }

        /// <summary>
        /// Returns a fixed 3 degrees whatever the input. The point lists and flipY are not read, so
        /// an empty or mismatched list still gives 3 degrees.
        /// </summary>
        protected override AlignDelta CalculateT(List<DoublePoint> meaPoints, List<DoublePoint> refPoints, int flipY)
        {
            // Input1 vs Input2 T를 보정하는 함수

            return new AlignDelta
            {
                T = Angle.CreateWithDegree(3),
            };
        }

        /// <summary>
        /// The ICP variant returns a fixed 9 degrees, which tells it apart from CalculateT in a log
        /// or a test.
        /// </summary>
        protected override AlignDelta CalculateT_ICP(List<DoublePoint> meaPoints, List<DoublePoint> refPoints, int flipY)
        {
            // Input1 vs Input2 T를 보정하는 함수
            return new AlignDelta
            {
                T = Angle.CreateWithDegree(9),
            };
        }

        /// <summary>
        /// Returns a fixed translation of (1,2) with a 3 degree rotation. thetaOrigin and alignT
        /// are ignored.
        /// </summary>
        protected override AlignDelta CalculateXY(List<DoublePoint> meaPoints, List<DoublePoint> refPoints, int flipY,
            DoublePoint thetaOrigin, Angle alignT)
        {
            // Input1 vs Input2 XY를 보정하는 함수

            return new AlignDelta
            {
                Translation = new StaticPoint(1,2),
                T = Angle.CreateWithDegree(3),
            };
        }

        /// <summary>
        /// Returns a fixed delta of (4,5) and 6 degrees. The measured point, the reference point
        /// and theta are ignored.
        /// </summary>
        protected override AlignDelta CalculateXYT(DoublePoint meaPoint, DoublePoint refPoint, int flipY, 
            DoublePoint thetaOrigin, Angle theta)
        {
            // Input1 vs Input2 XYT를 보정하기 위해 Delta를 계산하는 함수

            return new AlignDelta
            {
                Translation = new StaticPoint(4,5),
                T = Angle.CreateWithDegree(6),
            };
        }    
    }
}

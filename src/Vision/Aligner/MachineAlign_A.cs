/*
 * Align mode whose calculation overrides each return a fixed delta. They do not read the measured
 * points, reference points, flip flag, theta origin or angle passed in.
 */
using VisionAligner;
using VisionCommon;

namespace WeldingCommon.Vision.Aligner
{
    public class MachineAlign_A : AlignMode
    {
        public MachineAlign_A(AlignInfo alignInfo) : base(alignInfo)
        {          
        }

        /// <summary>
        /// Sets only a 3 degree rotation; Translation stays as a new AlignDelta has it.
        /// </summary>
        protected override AlignDelta CalculateT(System.Collections.Generic.List<DoublePoint> meaPoints, System.Collections.Generic.List<DoublePoint> refPoints, int flipY)
        {
            AlignDelta result = new AlignDelta();

            result.T = Angle.CreateWithDegree(3.0);

            return result;
        }

        /// <summary>
        /// The ICP variant sets a 9 degree rotation and nothing else.
        /// </summary>
        protected override AlignDelta CalculateT_ICP(System.Collections.Generic.List<DoublePoint> meaPoints, System.Collections.Generic.List<DoublePoint> refPoints, int flipY)
        {
            AlignDelta result = new AlignDelta();

            result.T = Angle.CreateWithDegree(9.0);

            return result;
        }

        /// <summary>
        /// Sets translation (1.0, 2.0) and the same 3 degree rotation as CalculateT, whatever
        /// alignT holds.
        /// </summary>
        protected override AlignDelta CalculateXY(System.Collections.Generic.List<DoublePoint> meaPoints, System.Collections.Generic.List<DoublePoint> refPoints, int flipY, DoublePoint thetaOrigin, Angle alignT)
        {
            AlignDelta result = new AlignDelta();

            result.Translation = new StaticPoint(1.0, 2.0);
            result.T = Angle.CreateWithDegree(3.0);

            return result;
        }

        /// <summary>
        /// The single-point XYT calculation sets translation (4.0, 5.0) and a 6 degree rotation.
        /// </summary>
        protected override AlignDelta CalculateXYT(DoublePoint meaPoint, DoublePoint refPoint, int flipY, DoublePoint thetaOrigin, Angle theta)
        {
            AlignDelta result = new AlignDelta();

            result.Translation = new StaticPoint(4.0, 5.0);
            result.T = Angle.CreateWithDegree(6.0);

            return result;
        }
    }
}

/*
 * Motion for which RelMove, AbsMove and MovePosition each return 0 and move nothing, and
 * GetPosition returns a new default Position.
 */
using Aurora.Api.Devices;
using VisionCommon;

namespace WeldingCommon.Vision.Device
{
    public class UvwAlignMotion : IMotion
    {
        public int RelMove(Position delta)
        {
            return 0;
        }

        public int AbsMove(Position position)
        {
            return 0;
        }

        public int MovePosition(ePositionType positionType)
        {
            return 0;
        }

        public Position GetPosition()
        {
            return new Position();
        }
    }
}

/*
 * Sequence adapter that EquipSeqManager assigns to the BOTTOM_CAM1 sub-system, logging under the
 * tag MainAlignSeqAdapter. Both action nodes log a message and return SequenceAction.Ok(), the NG
 * test node included. The decision node logs and returns "SEQ_ID_NEXT" without choosing from the
 * branches it is given.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;

namespace WeldingCommon.Vision.Device
{
    public class MainAlignSeqAdapter : MachineSeqAdapter
    {
        public MainAlignSeqAdapter() : base(typeof(MainAlignSeqAdapter).Name)
        {
        }

        public override SequenceActionResult TestActionNode(SequenceContext context, string id, SequenceActionResult param)
        {
            _logger.I($"Test Action", nameof(TestActionNode));
            return SequenceAction.Ok();
        }

        public override SequenceActionResult NgTestActionNode(SequenceContext context, string id, SequenceActionResult param)
        {
            _logger.I($"Ng Test Action", nameof(NgTestActionNode));
            return SequenceAction.Ok();
        }

        public override string TestDecisionNode(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            _logger.I($"Test Decision", nameof(TestDecisionNode));
            return "SEQ_ID_NEXT";
        }
    }
}

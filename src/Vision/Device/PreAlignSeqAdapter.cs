/*
 * Sequence adapter that EquipSeqManager assigns to each sub-system before BOTTOM_CAM1 is given the
 * main align adapter; it logs under the tag PreAlignSeqAdapter. Both action nodes log and return
 * SequenceAction.Ok(). The decision node logs and returns "SEQ_ID_NEXT" whatever the given
 * branches are.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;

namespace WeldingCommon.Vision.Device
{
    public class PreAlignSeqAdapter : MachineSeqAdapter
    {
        public PreAlignSeqAdapter() : base(typeof(PreAlignSeqAdapter).Name)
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

/*
 * Base class for sequence adapters. Its constructor registers the three abstract handlers under
 * the names TestActionNode, NgTestActionNode and TestDecisionNode, so a subclass only overrides
 * them and the sequence finds them by those names. A decision node returns the id of the next
 * sequence step.
 */
using Aurora.Api;
using VisionCommon;
using System.Collections.Generic;

namespace WeldingCommon.Vision.Device
{
    public abstract class MachineSeqAdapter : SeqAdapter
    {
        public MachineSeqAdapter(string logTag) : base(logTag)
        {
            SetActionNode("TestActionNode", TestActionNode);
            SetActionNode("NgTestActionNode", NgTestActionNode);

            SetDeicisionNode("TestDecisionNode", TestDecisionNode);
        }

        public abstract SequenceActionResult TestActionNode(SequenceContext context, string id, SequenceActionResult param);
        public abstract SequenceActionResult NgTestActionNode(SequenceContext context, string id, SequenceActionResult param);
        //결정판단은 다음시퀀스 ID값을 반환
        public abstract string TestDecisionNode(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param);
    }
}

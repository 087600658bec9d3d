using System.Collections.Generic;
using PanTilt.Entities;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 预置位设置/移除/调用：cmd2 为 EnumPresetOperationType（3/5/7），data2 为预置位号
    /// </summary>
    public class SendPresetOperation : BaseEchoCmd
    {
        private readonly PresetOperation operation;

        public SendPresetOperation(PresetOperation presetOperation, int add = -2) : base(add)
        {
            operation = presetOperation;
        }

        internal override List<byte[]> Send()
        {
            return Frame(0x00, (byte)operation.PresetOperationType, 0x00, operation.PositionNum);
        }
    }
}

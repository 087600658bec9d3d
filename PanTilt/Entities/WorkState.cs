/*
 * Pairs a work mode with two byte values, Num1 and Num2, as plain settable properties with no
 * checks.
 */
using PanTilt;
using PanTilt.Cmds;
using PanTilt.Utils;
using System.Linq.Expressions;

namespace PanTilt.Entities
{
    public class WorkState
    {
        public PanTilt.Enums.EnumWorkMode WorkMode { get; set; }

        public byte Num1 { get; set; }
        public byte Num2 { get; set; }
    }
}

/*
 * Checks the pan-tilt rules that need no device. These are staging and updating in AppConfigInfo,
 * the angle and speed byte conversions at their limits, how a command classifies a reply, and how
 * listeners find a valid feedback frame in a buffer. Test frames come from Frame, which appends
 * the checksum CmdHelper.Sum computes, so each frame is valid unless a test alters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PanTilt.Cmds;
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using Xunit;

namespace FigSpec.Tests.PanTilt
{
    public class PanTiltRulesTests
    {
        /// <summary>
        /// Appends the checksum that CmdHelper.Sum computes over the given bytes plus a trailing
        /// zero. LINQ Append returns a new sequence, so the zero only pads the input to Sum and is
        /// not kept in f.
        /// </summary>
        private static List<byte> Frame(params byte[] b)
        {
            var f = b.ToList();
            f.Add(CmdHelper.Sum(f.Append((byte)0).ToArray()));
            return f;
        }

        [Fact]
        public void AppConfig_AddGenerateUpdateContains()
        {
            var config = new AppConfigInfo();
            Assert.True(config.Add(new PanTiltBaseInfo { Add = 2, PortName = "a" }));
            Assert.False(config.Contains(2));            // staged until Generate
            config.Generate();
            Assert.True(config.Contains(2));
            // Generate moves staged devices into the list and empties PanTiltTemp.
            Assert.Empty(config.PanTiltTemp);
            var changed = new PanTiltBaseInfo { Add = 2, PortName = "b", PresetPositionList = new List<byte> { 4 } };
            changed.HSpeedInfo.Speed = 20;
            Assert.True(config.Update(changed));
            // Update only changes a device already listed, and address 3 is not.
            Assert.False(config.Update(new PanTiltBaseInfo { Add = 3 }));
            Assert.True(config.GetPanTilt(2, out PanTiltBaseInfo pt));
            Assert.Equal(("b", 20d), (pt.PortName, pt.HSpeedInfo.Speed));
            Assert.Equal(new List<byte> { 4 }, pt.PresetPositionList);
            pt.PortName = "c";                           // the stored device itself, edited and passed back
            // Passing the stored object itself back must keep its presets.
            Assert.True(config.Update(pt));
            Assert.Equal(new List<byte> { 4 }, pt.PresetPositionList);
            Assert.Throws<ArgumentNullException>(() => config.Add(null));
            config.Generate();                           // empty staging wipes the list
            Assert.False(config.Contains(2));
        }

        [Fact]
        public void AngleAndSpeedBytes_AtTheirLimits()
        {
            // -60° tilt encodes as E8 90 and decodes back, and 360° pan round-trips through 8C A0.
            Assert.Equal(((byte)0xE8, (byte)0x90), AngleHelper.ConvertVerticalAngleToBytes(-60));
            Assert.Equal(-60, AngleHelper.ConvertBytesToVerticalAngle(0xE8, 0x90));
            Assert.Equal(((byte)0x8C, (byte)0xA0), AngleHelper.ConvertUnsignedAngleToBytes(360));
            Assert.Equal(360, AngleHelper.ConvertUnsignedBytesToAngle(0x8C, 0xA0));
            // 37.5 maps to 62 and 0.12 to 0. Pan speed 37.6, vertical speed 15.1, vertical angle
            // 60.01 and angle -0.01 throw.
            Assert.Equal(62, SpeedHelper.SpeedConvert(37.5));
            Assert.Equal(0, SpeedHelper.SpeedConvert(0.12));
            Assert.Throws<ArgumentException>(() => new BaseSpeedInfo { Speed = 37.6 }.CalSpeedByte());
            Assert.Throws<ArgumentException>(() => new BaseSpeedInfo { Speed = 15.1, EnumAngleType = EnumBaseAngleType.Vertical }.CalSpeedByte());
            Assert.Throws<ArgumentException>(() => new BaseAngleInfo { Angle = 60.01, EnumAngleType = EnumBaseAngleType.Vertical }.CalAngleByte());
            Assert.Throws<ArgumentException>(() => new BaseAngleInfo { Angle = -0.01 }.CalAngleByte());
            // tilt to -60° at 15°/s: speed byte 25 in cmd1, 0x4D, the signed angle
            Assert.Equal(Frame(0xFF, 1, 25, 0x4D, 0xE8, 0x90), new SendMoveToAngle(new MoveToAngle(EnumBaseAngleType.Vertical, -60, 15), 1).Send()[0]);
        }

        [Fact]
        public void PreHandleResponse_RightWrongFail()
        {
            var stop = new SendStop(1);
            byte[] sent = stop.Send()[0];
            // The command's own frame echoed back counts as Right. Payload FF FF FF FF is Wrong,
            // EE EE EE EE is Fail, and an unrelated reply or a frame cut to six bytes is Default.
            Assert.Equal(EnumDeviceResponseResult.Right, stop.PreHandleResponse(sent.ToList()));
            Assert.Equal(EnumDeviceResponseResult.Wrong, stop.PreHandleResponse(Frame(0xFF, 1, 0xFF, 0xFF, 0xFF, 0xFF)));
            Assert.Equal(EnumDeviceResponseResult.Fail, stop.PreHandleResponse(Frame(0xFF, 1, 0xEE, 0xEE, 0xEE, 0xEE)));
            Assert.Equal(EnumDeviceResponseResult.Default, stop.PreHandleResponse(Frame(0xFF, 1, 0, 0x59, 0, 0)));
            Assert.Equal(EnumDeviceResponseResult.Default, stop.PreHandleResponse(sent.Take(6).ToList()));
            Assert.False(stop.Check(Frame(0xFF, 1, 0xEE, 0xEE, 0xEE, 0xEE)));   // a failure is no acknowledgment
        }

        [Fact]
        public void Listeners_FindValidFramesOnly()
        {
            var angle = new ListenAngleReturnFeedback(1);
            object olock = new object();
            // Bytes before and after the frame, including a stray 0x59, must not stop the listener
            // from finding it.
            var buf = new List<byte> { 0x00, 0x59 };
            buf.AddRange(Frame(0xFF, 1, 0xC5, 0x02, 0x03, 0xE8));
            buf.Add(0x42);
            Assert.True(angle.CheckAndHandle(olock, buf, out BaseAngleInfo info));
            Assert.Equal((EnumBaseAngleType.Horizontal, (byte)0x03, (byte)0xE8), (info.EnumAngleType, info.H_AngleByte, info.L_AngleByte));
            Assert.Equal(new List<byte> { 0x00, 0x59, 0x42 }, buf);   // the frame is taken out
            var badSum = Frame(0xFF, 1, 0xC5, 0x02, 0x03, 0xE8);
            badSum[6]++;
            // A checksum off by one fails the check.
            Assert.False(angle.Check(badSum));
            Assert.False(angle.Check(Frame(0xFF, 2, 0xC5, 0x02, 0x03, 0xE8)));   // other address
            Assert.False(angle.Check(Frame(0xFF, 1, 0xC5, 0x07, 0x03, 0xE8)));   // no such return type

            var preset = new ListenPresetPositionStatusReturnFeedback(1);
            // A status frame of type 0x07 carries preset number 5 in its last data byte.
            Assert.True(preset.CheckAndHandle(olock, Frame(0xFF, 1, 0x9F, 0x07, 0x00, 0x05), out PresetPositionStatusReturnFeedbackInfo p));
            Assert.Equal((EnumPresetPositionStatusReturnFeedbackType.P_L_Return, (byte)5), (p.PresetPositionStatusReturnFeedbackType, p.PP_Num2));
            Assert.False(preset.Check(Frame(0xFF, 2, 0x9F, 0x07, 0x00, 0x05)));
        }
    }
}

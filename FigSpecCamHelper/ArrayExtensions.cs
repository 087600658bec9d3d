using System;

namespace FigSpecCamHelper
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// 最接近 target 的值及其索引（相同距离取前者）
        /// </summary>
        public static (float value, int index) GetAbsNearValue(this float[] values, float target)
        {
            int index = 0;
            for (int i = 1; i < values.Length; i++)
            {
                if (Math.Abs(values[i] - target) < Math.Abs(values[index] - target))
                {
                    index = i;
                }
            }
            return (values[index], index);
        }
    }
}

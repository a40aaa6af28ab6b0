/*
 * Rotates a 2D vector by an angle given in degrees, radians or gradians, keeping its length.
 */
using System;
using System.Windows;

namespace SELLELIN.Tools
{
    public static class VectorUtility
    {
        public enum Units { DEGREES, RADIANS, GRADIANS }

        public static Vector RotateVector(double angle, Vector original)
        {
            // Degrees are the default unit.
            return RotateVector(angle, Units.DEGREES, original);
        }

        public static Vector RotateVector(double angle, Units unit, Vector original)
        {
            // Radians need no conversion and pass through the switch unchanged; a full turn is 360
            // degrees or 400 gradians.
            switch (unit)
            {
                case Units.DEGREES:
                    angle = (angle * Math.PI) / 180.0;
                    break;
                case Units.GRADIANS:
                    angle = (angle * Math.PI) / 200.0;
                    break;
            }

            Vector ret = new Vector();
            // The vector's own angle plus the rotation, scaled back by its length: rotating (1, 0)
            // by 90 degrees gives about (0, 1), and a zero vector stays zero.
            double baseAngle = Math.Atan2(original.Y, original.X);
            ret.X = Math.Cos(angle + baseAngle) * original.Length;
            ret.Y = Math.Sin(angle + baseAngle) * original.Length;
            return ret;
        }
    }
}

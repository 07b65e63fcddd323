/*
 * Holds one record as public string fields, which CubePro serializes to JSON and binds into CUBE01
 * and staging SQL.
 */
using System;

namespace FrimsLib.cube
{
    public class CubeObject
    {
        public string ProNo;
        public string Guid;
        public string Length;
        public string Width;
        public string Height;
        public string TrmNo;
        public string Piece;
        public string Operator;
        public string Date;
        public string Time;
        public string User;
    }
}

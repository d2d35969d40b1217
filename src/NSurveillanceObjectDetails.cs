/*
 * Holds classification results for a detected object as three value types: one for object type,
 * one for direction of travel and one for color. Each pairs a chosen enum value with one float
 * confidence per candidate category. The structs use sequential layout, so their fields sit in
 * memory in declared order, which matters when they are marshaled to or from unmanaged code. Every
 * property is a bare get/set over its field with no validation. Nothing here enforces a range, a
 * sum, or that the chosen value matches the highest confidence.
 */
using System;
using System.Runtime.InteropServices;

namespace Neurotec.Surveillance
{
	/// <summary>
	/// Sequential layout fixes the field order, so adding, removing or reordering the private
	/// fields below shifts the offsets of every later field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NSurveillanceObjectTypeDetails 
	{
        /// <summary>
        /// Declared first, so this field occupies the start of the struct. The five float
        /// confidences follow in the order car, person, bus, truck, bike.
        /// </summary>
        private NSurveillanceObjectType type;
        private float carConfidence;
        private float personConfidence;
        private float busConfidence;
        private float truckConfidence;
        private float bikeConfidence;

        /// <summary>
        /// Setting Type leaves all confidences unchanged, and setting a confidence never updates
        /// Type, so callers keep the two consistent themselves.
        /// </summary>
        public NSurveillanceObjectType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Reads 0 on a struct created with new or default, since every struct field starts zeroed.
        /// </summary>
        public float CarConfidence 
        {
            get { return carConfidence; }
            set { carConfidence = value; }
        }

        public float PersonConfidence 
        {
            get { return personConfidence; }
            set { personConfidence = value; }
        }

        public float BusConfidence 
        {
            get { return busConfidence; }
            set { busConfidence = value; }
        }

        public float TruckConfidence 
        {
            get { return truckConfidence; }
            set { truckConfidence = value; }
        }

        public float BikeConfidence 
        {
            get { return bikeConfidence; }
            set { bikeConfidence = value; }
        }
	}

    /// <summary>
    /// This struct has the same shape as the type details: one enum field followed by eight float
    /// confidences, one per compass point, in clockwise order from north.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NSurveillanceObjectDirectionDetails 
    {
        /// <summary>
        /// This field stays first in memory. The order north, north-east, east through north-west
        /// is part of the layout.
        /// </summary>
        private NSurveillanceObjectDirection direction;
        private float northConfidence;
        private float northEastConfidence;
        private float eastConfidence;
        private float southEastConfidence;
        private float southConfidence;
        private float southWestConfidence;
        private float westConfidence;
        private float northWestConfidence;

        public NSurveillanceObjectDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public float NorthConfidence 
        {
            get { return northConfidence; }
            set { northConfidence = value; }
        }

        public float NorthEastConfidence 
        {
            get { return northEastConfidence; }
            set { northEastConfidence = value; }
        }

        public float EastConfidence 
        {
            get { return eastConfidence; }
            set { eastConfidence = value; }
        }

        public float SouthEastConfidence 
        {
            get { return southEastConfidence; }
            set { southEastConfidence = value; }
        }

        public float SouthConfidence 
        {
            get { return southConfidence; }
            set { southConfidence = value; }
        }

        public float SouthWestConfidence 
        {
            get { return southWestConfidence; }
            set { southWestConfidence = value; }
        }

        public float WestConfidence 
        {
            get { return westConfidence; }
            set { westConfidence = value; }
        }

        public float NorthWestConfidence 
        {
            get { return northWestConfidence; }
            set { northWestConfidence = value; }
        }
    }

    /// <summary>
    /// This struct follows the same pattern with ten float confidences after the enum. Its size is
    /// the enum's underlying size plus ten four-byte floats.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NSurveillanceObjectColorDetails 
    {
        /// <summary>
        /// This field occupies the leading slot, and the color confidences follow from red through
        /// gray in declared order.
        /// </summary>
        private NSurveillanceObjectColor color;
        private float redColorConfidence;
        private float orangeColorConfidence;
        private float yellowColorConfidence;
        private float greenColorConfidence;
        private float blueColorConfidence;
        private float silverColorConfidence;
        private float whiteColorConfidence;
        private float blackColorConfidence;
        private float brownColorConfidence;
        private float grayColorConfidence;

        /// <summary>
        /// Like Type and Direction, this setter only stores the value and leaves every confidence
        /// unchanged.
        /// </summary>
        public NSurveillanceObjectColor Color
        {
            get { return color; }
            set { color = value; }
        }

        public float RedColorConfidence 
        {
            get { return redColorConfidence; }
            set { redColorConfidence = value; }
        }

        public float OrangeColorConfidence 
        {
            get { return orangeColorConfidence; }
            set { orangeColorConfidence = value; }
        }

        public float YellowColorConfidence 
        {
            get { return yellowColorConfidence; }
            set { yellowColorConfidence = value; }
        }

        public float GreenColorConfidence 
        {
            get { return greenColorConfidence; }
            set { greenColorConfidence = value; }
        }

        public float BlueColorConfidence 
        {
            get { return blueColorConfidence; }
            set { blueColorConfidence = value; }
        }

        public float SilverColorConfidence 
        {
            get { return silverColorConfidence; }
            set { silverColorConfidence = value; }
        }

        public float WhiteColorConfidence 
        {
            get { return whiteColorConfidence; }
            set { whiteColorConfidence = value; }
        }

        public float BlackColorConfidence 
        {
            get { return blackColorConfidence; }
            set { blackColorConfidence = value; }
        }

        public float BrownColorConfidence 
        {
            get { return brownColorConfidence; }
            set { brownColorConfidence = value; }
        }

        /// <summary>
        /// Gray is the last field in memory, so a color confidence added after it leaves every
        /// earlier offset unchanged, while inserting one earlier shifts the fields after it.
        /// </summary>
        public float GrayColorConfidence 
        {
            get { return grayColorConfidence; }
            set { grayColorConfidence = value; }
        }
    }
}

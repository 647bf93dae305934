/*
 * Pairs a value with its speed as two public, mutable doubles that the constructor sets.
 */
namespace DXGameBase
{
	//----------------------------------------------------------------//
	// V1
	//----------------------------------------------------------------//
	public class V1
	{
		public double value;
		public double speed;


		//----------------------------------------------------------------//
		public V1( double _value, double _speed )
		{
			value	= _value;
			speed	= _speed;
		}
		//-----------------------------   -----------------------------------//
	};
}

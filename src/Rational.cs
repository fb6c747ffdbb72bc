using System;
using UnityEngine;

/// <summary>
/// An exact fraction kept reduced with a positive denominator; note lengths and positions in ticks.
/// Two rationals are equal when their values are.
/// </summary>
public class Rational {

	public static readonly Rational zero = new Rational(0, 1);

	public readonly int numerator;
	public readonly int denominator;

	public Rational(int numerator, int denominator) {
		int gcd = Gcd(Math.Abs(numerator), Math.Abs(denominator));
		if (denominator < 0) {
			gcd = -gcd;
		}
		this.numerator = numerator / gcd;
		this.denominator = denominator / gcd;
	}

	public float f {
		get { return (float)numerator / denominator; }
	}

	/// <summary>
	/// The whole part.
	/// </summary>
	public int i {
		get { return numerator / denominator; }
	}

	public bool isWhole() {
		return denominator == 1;
	}

	/// <summary>
	/// How many whole times divisor fits in this value.
	/// </summary>
	public int DivideWhole(int divisor) {
		return numerator / (denominator * divisor);
	}

	public static Rational operator +(Rational a, Rational b) {
		return new Rational(a.numerator * b.denominator + b.numerator * a.denominator, a.denominator * b.denominator);
	}

	public static bool operator ==(Rational a, Rational b) {
		return Equals(a, b);
	}

	public static bool operator !=(Rational a, Rational b) {
		return !Equals(a, b);
	}

	public override bool Equals(object obj) {
		Rational other = obj as Rational;
		return (object)other != null && numerator == other.numerator && denominator == other.denominator;
	}

	public override int GetHashCode() {
		return numerator * 397 ^ denominator;
	}

	/// <summary>
	/// "3" for a whole value, "2/3" otherwise.
	/// </summary>
	public override string ToString() {
		return isWhole() ? numerator.ToString() : numerator + "/" + denominator;
	}

	static int Gcd(int a, int b) {
		while (b != 0) {
			int t = a % b;
			a = b;
			b = t;
		}
		return a;
	}
}

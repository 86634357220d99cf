/*
 * Pairs a fixed block model and a similarity weight, both built over the same mesh, with one mix
 * ratio. Callers can read either component or evaluate it directly. The ratio drives BlendValue
 * and the two predicates, which test it as below 1 and above 0.
 */
#pragma warning disable 429

using System;
using devDept.Meshing;

internal sealed class CellCache<TFirst, TSecond> where TFirst : new() where TSecond : new()
{
private FixedBlockModel<TFirst, TSecond> fixedBlock;
private SimilarityWeight<TFirst, TSecond> adaptiveBlock;
private double mixRatio;

public CellCache( ConstraintRecoveryMesh<TFirst, TSecond> mesh, double ratio, bool flag ) : base()
{
    fixedBlock = new FixedBlockModel<TFirst, TSecond>( mesh );
    adaptiveBlock = new SimilarityWeight<TFirst, TSecond>( mesh, flag );
    mixRatio = ratio;
}

public void
SetMixRatio( double ratio )
{
    mixRatio = ratio;
}

public FixedBlockModel<TFirst, TSecond>
GetFixedBlock()
{
    return fixedBlock;
}

public SimilarityWeight<TFirst, TSecond>
GetAdaptiveBlock()
{
    return adaptiveBlock;
}

public double
ComplementRatio()
{
    return 1d - mixRatio;
}

public double
GetMixRatio()
{
    return mixRatio;
}

public bool
IsPartiallyAdaptive()
{
    bool result;

    result = mixRatio < 1d;
    return result;
}

public bool
HasAdaptiveWeight()
{
    bool result;

    result = mixRatio > 0d;
    return result;
}

public double
EvaluateFixed( TetrahedronElement<TSecond> element )
{
    double result;

    result = fixedBlock.val( element );
    return result;
}

public double
EvaluateAdaptive( Edge<TSecond> edge, bool flag )
{
    double result;

    result = adaptiveBlock.ComputeWeightFromPair( edge, flag );
    return result;
}

public double
BlendValue( double baseValue, double target )
{
    double result;

    result = PowerBlend( baseValue, target, mixRatio );
    return result;
}

/// <summary>
/// For positive inputs and an exponent below 1, returns base^(1-e) * target^e, a geometric
/// interpolation; otherwise returns the target. Example: base 4, target 16 and exponent 0.5 give
/// (16/4)^0.5 * 4 = 8, while exponent 0 gives the base unchanged.
/// </summary>
public static double
PowerBlend( double baseValue, double target, double exponent )
{
    double result;

    if ( exponent < 1d )
    {
        result = Math.Pow( target / baseValue, exponent ) * baseValue;
    }
    else
    {
        result = target;
    }
    return result;
}
}

/*
 * Holds the pitch-listening settings: Start loads them from the BuildMode singleton, and the
 * property setters write them back there. The threshold value maps exponentially to an upper
 * bound. The lower bound is that upper bound times the min factor, and only the lower bound is
 * passed to the detector. Changing threshold or threshMinFactor saves the settings and recomputes
 * both bounds. Changing maxDeltaTime only saves them.
 */
using UnityEngine;

public class PitchThresholdManager : SingletonScript<PitchThresholdManager>
{
    public PitchDetector detector;
 
    private float _threshold;
    private float _threshMin;
    private float _threshMax;

    private float _threshMinFactor = 0.05F;
    public int _shiftSizeExponent = 10;
    public float _maxDeltaTime = 0.5F;
 
    public void Start()
    {
        // These loads must come before CalculateThresh, so that the bounds come from the stored
        // BuildMode values rather than the field defaults.
        _threshMinFactor = SingletonScript<BuildMode>.i.androidDeviceLlisteningMinFactorThreshold;
        _threshold =  SingletonScript<BuildMode>.i.androidDeviceListeningThreshold;
        _shiftSizeExponent = SingletonScript<BuildMode>.i.androidDeviceShiftSizeExponent;
        _maxDeltaTime = SingletonScript<BuildMode>.i.androidDeviceMaxDeltaTime;
        CalculateThresh();
    }

    /// <summary>
    /// Copies all four current values into BuildMode, which is where Start reads them from the next
    /// time.
    /// </summary>
    public void SetThreshAsDefault()
    {
        SingletonScript<BuildMode>.i.androidDeviceLlisteningMinFactorThreshold = _threshMinFactor;
        SingletonScript<BuildMode>.i.androidDeviceListeningThreshold = _threshold ;
        SingletonScript<BuildMode>.i.androidDeviceShiftSizeExponent = _shiftSizeExponent;
        SingletonScript<BuildMode>.i.androidDeviceMaxDeltaTime = _maxDeltaTime;
    }

  
 
    /// <summary>
    /// Exponential map 0.0005 * 100^t: t = 0 gives 0.0005, t = 1 gives 0.05 and t = 2 gives 5. Each
    /// step of 1 in t multiplies the result by 100.
    /// </summary>
    private float thresh(float t)
    {
        return 0.0005f*Mathf.Pow(100,t);
    }
 
    public float threshMin
    {
        get { 
            return _threshMin;
        }
    }

    public float threshMax
    {
        get { 
            return _threshMax;
        }
    }



    public float threshMinFactor
    {		
        get { 
            return _threshMinFactor;
        }
        set { 
            // The equality check skips the save and the recalculation when the value is unchanged.
            if (_threshMinFactor != value)
            {
                _threshMinFactor = value;
                SetThreshAsDefault();
                CalculateThresh();  
            }
        }
    }

    public float maxDeltaTime
    { 
        get { 
            return _maxDeltaTime;
        }
        set {
            if (_maxDeltaTime != value)
            {
                _maxDeltaTime = value;
                SetThreshAsDefault();
            }
        }
    }

    /// <summary>
    /// Threshold 1 with factor 0.05 gives a max of 0.05 and a min of 0.0025, and the detector
    /// receives 0.0025. With no detector, the bounds are still stored and only a warning is logged.
    /// </summary>
    private void CalculateThresh()
    {
        _threshMax = thresh(_threshold);            
        _threshMin = _threshMax*_threshMinFactor;
        if (detector != null)
        {
            detector.SetThreshold(_threshMin);
        }
        else
        {
            Debug.LogWarning("You done messed up real bad");
        }
    }

    public float threshold
    {
        get { 
            return  _threshold;
        }
        set { 
            if (_threshold != value)
            {
                _threshold=  value;
                SetThreshAsDefault();
                CalculateThresh(); 
            }
        }
    }

    /// <summary>
    /// Returns the same value as threshMin.
    /// </summary>
    public float adjustedMinThreshold
    {
        get { 
            return  _threshMin;
        }
    }


}

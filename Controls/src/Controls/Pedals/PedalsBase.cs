/*
 * Holds throttle and brake percentages for pedal devices, both as public properties and as named
 * entries in a parameter dictionary whose change event keeps the properties in step.
 */
using Motion.Signal.Common.Algorithms;
using Controls.Common;


namespace Controls.Pedals;

public class PedalsBase
{
    public IAlgorithmDictionary<string, double> Parameters { get;  }

    public double ThrottleMax { get; private set; }
    public double BrakesMax { get; private set; }

    public PedalsBase(DeviceSettings settings)
    {
        Parameters = new AlgorithmParametersDictionary<string, double>();
        Parameters.ParameterChanged += OnParameterChanged;
        Parameters.Add("ThrottleMax", settings.Pedals.ThrottleMax);
        Parameters.Add("BrakesMax", settings.Pedals.BrakesMax);

        ThrottleMax = settings.Pedals.ThrottleMax;
        BrakesMax = settings.Pedals.BrakesMax;
    }

    ~PedalsBase()
    {
        Parameters.ParameterChanged -= OnParameterChanged;
    }

    private void OnParameterChanged(object sender, AlgorithmParameterChangedEventArgs<string, double> e)
    {
        // Keys other than these two are ignored; a new value takes effect on the next AddData call
        // of the derived device.
        if (e.Key == "ThrottleMax")
        {
            ThrottleMax = e.Value;
            return;
        }

        if (e.Key == "BrakesMax")
        {
            BrakesMax = e.Value;
        }
    }
}

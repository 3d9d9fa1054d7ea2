using BranelorLogger;
using System;
using System.Collections.Generic;
using System.Linq;

namespace API.RenmeZa
{
    /// <summary>
    /// Abstracts the motion parameters into a generic form for general use.
    /// </summary>
    public sealed class MotionParameters
    {
        /// <summary>
        /// Current motion parameter values, by group.
        /// </summary>
        private Dictionary<ParameterGroup, Dictionary<string, Parameter>> _motionParameters;

        /// <summary>
        /// Default values for each parameter.
        /// </summary>
        private Dictionary<ParameterGroup, Dictionary<string, Parameter>> _defaultParameters;

        /// <summary>
        /// Parameter links defined in the default xml.
        /// These are used to recalculate dependant parameter values
        /// form their associated parameter updates.
        /// </summary>
        private Dictionary<string, List<Direct>> _linksDirect;

        /// <summary>
        /// Serializer to save the parameter values in the desired user location.
        /// </summary>
        private MotionParametersSerializer _serializer;

        /// <summary>
        /// Used to track if a load config was requested for a hardware update.
        /// </summary>
        private string _loadedHardwareId;

        /// <summary>
        /// Returns true if the parameters were not loaded correctly.
        /// </summary>
        public bool IsError { get; private set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MotionParameters()
        {
            // Starts empty so that the first LoadHardwareParameters call with a non-empty id
            // applies a preset.
            _loadedHardwareId = string.Empty;
        }

        /// <summary>
        /// Loads the motion parameters file.
        /// </summary>
        /// <param name="motionProfile"></param>
        /// <returns></returns>
        public bool Load( string motionProfile )
        {
            bool success = false;

            // A new serializer is made on each Load, so later Save and RevertChanges calls use the
            // profile given here.
            _serializer = new MotionParametersSerializer( motionProfile );

            BranelorLog.Log.Debug( "Deserializing started" );
            _motionParameters = _serializer.Deserialize();

            // The defaults also supply the link table. If there are no defaults, Load returns
            // false before merging, and IsError is left as it was.
            _defaultParameters = _serializer.DeserializeDefault( out _linksDirect );
            if( _defaultParameters == null )
            {
                return false;
            }

            if( _motionParameters == null )
            {
                return false;
            }

            // The merge runs before the hardware id is read, so a profile that lacks the key gets
            // the default id.
            AddNewParametersFromDefault();

            // Load actuator hardware parameters
            string hardwareId = GetParameterString( "ActuatorsHardwareId", AccessLevel.Advanced );
            // The preset overwrites values and limits in the Actuators, Platform and Algorithms
            // groups, then reapplies all links.
            LoadHardwareParameters( hardwareId );

            if( _motionParameters != null )
            {
                success = true;
            }

            BranelorLog.Log.Debug( $"Deserializing, result: {success}." );

            // IsError is cleared at the end, so lookup errors raised during Load do not outlive
            // it.
            IsError = false;
            return success;
        }

        /// <summary>
        /// Add new parameters from the default file to the loaded motion profile.
        /// </summary>
        private void AddNewParametersFromDefault()
        {
            // The profile is written at most once per merge, and only when something changed.
            var needsSave = false;

            foreach( var group in _defaultParameters )
            {
                var groupIndex = group.Key;
                if( !_motionParameters.ContainsKey( groupIndex ) )
                {
                    _motionParameters.Add( groupIndex, new Dictionary<string, Parameter>() );
                }

                foreach( var parameter in _motionParameters[ groupIndex ] )
                {
                    if( !group.Value.ContainsKey( parameter.Key ) )
                    {
                        _motionParameters[ groupIndex ].Remove( parameter.Key );
                        needsSave = true;
                    }
                }

                // The defaults decide type, access and limits, and also the value of Constant
                // parameters. Other user values are kept but clamped to the default range.
                foreach( var parameter in group.Value )
                {
                    if( !_motionParameters[ groupIndex ].ContainsKey( parameter.Key ) )
                    {
                        _motionParameters[ groupIndex ].Add( parameter.Key, parameter.Value );
                        needsSave = true;
                    }

                    // Update parameter type if it changed
                    if( _motionParameters[ groupIndex ][ parameter.Key ].Type !=
                      parameter.Value.Type )
                    {
                        _motionParameters[ groupIndex ][ parameter.Key ].Type =
                          parameter.Value.Type;
                        needsSave = true;
                    }

                    // Update access level if it changed
                    if( _motionParameters[ groupIndex ][ parameter.Key ].Access !=
                        parameter.Value.Access )
                    {
                        _motionParameters[ groupIndex ][ parameter.Key ].Access =
                            parameter.Value.Access;
                        needsSave = true;
                    }

                    // If factory user constant value changed
                    if( _motionParameters[ groupIndex ][ parameter.Key ].Access ==
                    AccessLevel.Constant
                        && Math.Abs( _motionParameters[ groupIndex ][ parameter.Key ].Value
                                        - parameter.Value.Value ) > 0.001 )
                    {
                        _motionParameters[ groupIndex ][ parameter.Key ].Value =
                                parameter.Value.Value;
                        needsSave = true;
                    }

                    // Check that the parameter is within the expected range
                    var minimum = parameter.Value.Minimum;
                    var maximum = parameter.Value.Maximum;
                    if( _motionParameters[ groupIndex ][ parameter.Key ].Minimum != minimum )
                    {
                        _motionParameters[ groupIndex ][ parameter.Key ].Minimum = minimum;
                        needsSave = true;
                    }
                    if( _motionParameters[ groupIndex ][ parameter.Key ].Maximum != maximum )
                    {
                        _motionParameters[ groupIndex ][ parameter.Key ].Maximum = maximum;
                        needsSave = true;
                    }
                    var value = _motionParameters[ groupIndex ][ parameter.Key ].Value;
                    if( value < minimum ||
                        value > maximum )
                    {
                        if( value < minimum )
                        {
                            _motionParameters[ groupIndex ][ parameter.Key ].Value = minimum;
                        }
                        else // (value > maximum)
                        {
                            _motionParameters[ groupIndex ][ parameter.Key ].Value = maximum;
                        }

                        needsSave = true;
                    }
                }
            }

            if( needsSave )
            {
                Save();
            }
        }

        /// <summary>
        /// Loads the saved motion parameters.
        /// This effectively reverses changes made without saving.
        /// </summary>
        public bool RevertChanges()
        {
            var success = false;

            BranelorLog.Log.Debug( "Deserializing started" );
            // Only current values are reloaded. Defaults, links and the loaded hardware id stay,
            // and the reloaded values are neither merged nor clamped.
            _motionParameters = _serializer.Deserialize();

            if( _motionParameters != null )
            {
                success = true;
            }

            BranelorLog.Log.Debug( $"After deserializing, result: {success}." );

            IsError = false;
            return success;
        }

        /// <summary>
        /// Lists all the motion parameters available for the requested access level.
        /// </summary>
        /// <param name="access">Level of access.</param>
        /// <returns>Parameter keys for the motion parameters with the specified access level.</returns>
        public List<string> GetParameters( AccessLevel access )
        {
            var parameters = new List<string>();

            foreach( var group in _motionParameters )
            {
                // Keys come from all groups in one list. The match is exact, so asking for
                // Advanced returns only Advanced parameters.
                parameters.AddRange( ( from mp in
                              @group.Value
                                       where mp.Value.Access == access
                                       select mp.Key ).ToList() );
            }

            return parameters;
        }

        /// <summary>
        /// Checks that the desired parameter exists and can be accessed with the required access level.
        /// </summary>
        /// <param name="key">Key of the parameter.</param>
        /// <param name="parameter">Reference to the parameter object.</param>
        /// <param name="access">Required access level of the parameter.</param>
        /// <returns>True, if the parameter cannot be accessed. False otherwise</returns>
        private bool CheckForParameterError( string key,
                                         Parameter parameter,
                                         AccessLevel access )
        {
            if( parameter == null )
            {
                BranelorLog.Log.Error( "Parameter " + key + " does not exist" );
                IsError = true;
                return true;
            }

            // Only Advanced requests are restricted, and they may reach only Advanced parameters.
            // Any other requested level reaches every parameter.
            if( ( access == AccessLevel.Advanced )
            && ( parameter.Access != AccessLevel.Advanced ) )
            {
                BranelorLog.Log.Error( "Parameter " + key + " cannot be accessed" );
                IsError = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the user limits of the request parameter.
        /// </summary>
        /// <param name="key">Key of the parameter.</param>
        /// <param name="minimum">Minimum.</param>
        /// <param name="maximum">Maximum.</param>
        /// <param name="access">AccessLevel.</param>
        public void GetLimits( string key,
                             out double minimum,
                             out double maximum,
                             AccessLevel access = AccessLevel.Advanced )
        {
            minimum = 0;
            maximum = 0;

            Parameter parameter = GetParameterObject( key );
            // On error both limits stay 0 and IsError is set.
            if( CheckForParameterError( key, parameter, access ) )
            {
                return;
            }

            minimum = parameter.Minimum;
            maximum = parameter.Maximum;
        }

        /// <summary>
        /// Sets a double motion parameter value.
        /// </summary>
        /// <param name="key">Key of the parameter.</param>
        /// <param name="value">Value.</param>
        /// <param name="access">Acess level.</param>
        public void SetParameterDouble( string key,
                                      double value,
                                      AccessLevel access = AccessLevel.Advanced )
        {
            Parameter parameter = GetParameterObject( key );
            if( CheckForParameterError( key, parameter, access ) )
            {
                return;
            }

            double minimum = parameter.Minimum;
            double maximum = parameter.Maximum;

            // The value is clamped before it is stored. The linked targets' limits then follow the
            // stored value.
            if( value < minimum )
            {
                BranelorLog.Log.Debug( $"Parameter {key} with value {value} is out of the {minimum}:{maximum} range. Updating to minimum." );
                value = minimum;
            }
            else if( value > maximum )
            {
                BranelorLog.Log.Debug( $"Parameter {key} with value {value} is out of the {minimum}:{maximum} range. Updating to maximum." );
                value = maximum;
            }

            parameter.Value = value;
            // Links run only here. The string and boolean setters never update dependent limits.
            UpdateDependencies( key );
        }

        /// <summary>
        /// Sets a string motion parameter value.
        /// </summary>
        /// <param name="key">Key of the parameter.</param>
        /// <param name="value">Value.</param>
        public void SetParameterString( string key,
                                      string value,
                                      AccessLevel access = AccessLevel.Advanced )
        {
            Parameter parameter = GetParameterObject( key );
            if( CheckForParameterError( key, parameter, access ) )
            {
                return;
            }

            // String values get no range check.
            parameter.StringValue = value;
        }

        /// <summary>
        /// Sets a boolean motion parameter.
        /// </summary>
        /// <param name="key">Key of the parameter.</param>
        /// <param name="value">Value.</param>
        /// <param name="access">Acess level.</param>
        public void SetParameterBoolean( string key,
                                       bool value,
                                       AccessLevel access = AccessLevel.Advanced )
        {
            Parameter parameter = GetParameterObject( key );
            if( CheckForParameterError( key, parameter, access ) )
            {
                return;
            }

            // Booleans are stored in Value as 1 or 0.
            parameter.Value = value ? 1 : 0;
        }

        /// <summary>
        /// Saves the current values to disk.
        /// </summary>
        public void Save()
        {
            // Only current values are written; the defaults are never written back.
            _serializer.Serialize( _motionParameters );
        }

        /// <summary>
        /// Retrieves a double motion parameter.
        /// Returns 0 if out of bounds or type is incorrect.
        /// </summary>
        /// <param name="key">Key of a parameter.</param>
        /// <returns>Value of the requested parameter.</returns>
        public double GetParameterDouble( string key,
                                        AccessLevel access = AccessLevel.Advanced )
        {
            double value = 0;

            Parameter parameter = GetParameterObject( key );
            if( CheckForParameterError( key, parameter, access ) )
            {
                return value;
            }

            // The type comes from Parameter.GetValue. A mismatch sets IsError and returns 0.
            if( parameter.GetValue() is double )
            {
                value = parameter.Value;
                return value;
            }

            IsError = true;
            return value;
        }

        /// <summary>
        /// Retrieves a double motion parameter from the default.
        /// Returns 0 if out of bounds or type is incorrect.
        /// </summary>
        /// <param name="key">Key of a parameter.</param>
        /// <returns>Value of the requested parameter.</returns>
        public double GetParameterDoubleDefault( string key,
                                                AccessLevel access = AccessLevel.Advanced )
        {
            double value = 0;

            Parameter parameter = GetParameterObjectDefault( key );
            if( CheckForParameterError( key, parameter, access ) )
            {
                return value;
            }

            if( parameter.GetValue() is double )
            {
                value = parameter.Value;
                return value;
            }

            IsError = true;
            return value;
        }

        /// <summary>
        /// Retrieves a string motion parameter.
        /// Returns empty string if out of bounds or type is incorrect.
        /// </summary>
        /// <param name="key">Key of a parameter.</param>
        /// <returns>Value of the requested parameter.</returns>
        public string GetParameterString( string key,
                                        AccessLevel access = AccessLevel.Advanced )
        {
            string value = string.Empty;

            Parameter parameter = GetParameterObject( key );
            if( CheckForParameterError( key, parameter, access ) )
            {
                return value;
            }

            if( parameter.GetValue() is string )
            {
                value = parameter.StringValue;
                return value;
            }

            IsError = true;
            return value;
        }

        /// <summary>
        /// Retrieves a boolean motion parameter.
        /// Returns false if out of bounds or type is incorrect.
        /// </summary>
        /// <param name="key">Key of a parameter.</param>
        /// <returns>Value of the requested parameter.</returns>
        public bool GetParameterBoolean( string key,
                                       AccessLevel access = AccessLevel.Advanced )
        {
            var value = false;

            Parameter parameter = GetParameterObject( key );
            if( CheckForParameterError( key, parameter, access ) )
            {
                return value;
            }

            object val = parameter.GetValue();
            if( val is bool boolVal )
            {
                value = boolVal;
                return value;
            }

            IsError = true;
            return value;
        }

        /// <summary>
        /// Finds the location of a parameter.
        /// </summary>
        /// <param name="key">The name to search for.</param>
        /// <returns>The reference to the parameter storedat that location.</returns>
        private Parameter GetParameterObject( string key )
        {
            // The first group holding the key wins, so keys need to be unique across groups.
            foreach( KeyValuePair<ParameterGroup, Dictionary<string, Parameter>> group in _motionParameters )
            {
                if( group.Value.ContainsKey( key ) )
                {
                    return group.Value[ key ];
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the location of a parameter from the default parameters list.
        /// </summary>
        /// <param name="key">The name to search for.</param>
        /// <returns>The reference to the parameter stored at that location.</returns>
        private Parameter GetParameterObjectDefault( string key )
        {
            foreach( KeyValuePair<ParameterGroup, Dictionary<string, Parameter>> group in
                           _defaultParameters )
            {
                if( group.Value.ContainsKey( key ) )
                {
                    return group.Value[ key ];
                }
            }

            return null;
        }

        /// <summary>
        /// Updates dependant values of a parameter.
        /// </summary>
        /// <param name="parameterKeyUpdated"></param>
        private void UpdateDependencies( string parameterKeyUpdated )
        {
            // Only links whose source is this key run. A target's Value is not re-clamped to its
            // new limits.
            if( _linksDirect == null || !_linksDirect.ContainsKey( parameterKeyUpdated ) )
            {
                return;
            }
            Parameter origin = GetParameterObject( parameterKeyUpdated );

            foreach( Direct link in _linksDirect[ parameterKeyUpdated ] )
            {
                Parameter target = GetParameterObject( link.ToKey );
                // The source's value becomes the target's minimum or maximum.
                UpdateParameter( origin, target, link.ToType );
            }
        }

        /// <summary>
        /// Updates all dependant values.
        /// </summary>
        private void UpdateAllDependencies()
        {
            // Null when the defaults defined no links.
            if( _linksDirect == null )
            {
                return;
            }

            // Update all direct dependencies
            foreach( KeyValuePair<string, List<Direct>> link in _linksDirect )
            {
                foreach( Direct direct in link.Value )
                {
                    Parameter source = GetParameterObject( direct.FromKey );
                    Parameter target = GetParameterObject( direct.ToKey );

                    UpdateParameter( source, target, direct.ToType );
                }
            }
        }

        /// <summary>
        /// Updates the values of the target parameter based on the type and origin values.
        /// </summary>
        /// <param name="source">Source or input parameter.</param>
        /// <param name="target">Target or output parameter.</param>
        /// <param name="type">Type of parameter.</param>
        private void UpdateParameter( Parameter source,
                                    Parameter target,
                                    LinkParameterType type )
        {
            if( source == null || target == null )
            {
                return;
            }

            // Any other link type leaves the target unchanged.
            switch( type )
            {
                case LinkParameterType.Minimum:
                    target.Minimum = source.Value;
                    break;
                case LinkParameterType.Maximum:
                    target.Maximum = source.Value;
                    break;
            }
        }

        /// <summary>
        /// Resets the motion parameter error status.
        /// </summary>
        public void ResetError()
        {
            IsError = false;
        }

        /// <summary>
        /// Retrieves the minimum and maximum values of the actuator hardware parameter.
        /// </summary>
        /// <param name="hwGroup">The hardware group to query.</param>
        /// <param name="key">Key of the hardware parameter.</param>
        /// <param name="minimum">The minimum allowed hardware value.</param>
        /// <param name="maximum">The maximum allowed hardware value.</param>
        public void GetHWParameterLimits( ParameterGroup hwGroup, string key, out double minimum, out double maximum )
        {
            minimum = 0;
            maximum = 0;

            // An unknown key gives 0 and 0 without setting IsError. A group missing from the
            // defaults makes the dictionary indexer throw.
            if( !_defaultParameters[ hwGroup ].ContainsKey( key ) )
            {
                return;
            }

            Parameter parameter = _defaultParameters[ hwGroup ][ key ];
            // The check is made at Advanced, so a non-Advanced hardware parameter gives 0 and 0
            // and sets IsError.
            if( CheckForParameterError( key, parameter, AccessLevel.Advanced ) )
            {
                return;
            }

            minimum = parameter.Minimum;
            maximum = parameter.Maximum;
        }

        /// <summary>
        /// Loads actuator hardware parameters if they changed.
        /// </summary>
        public bool LoadHardwareParameters( string hardwareId )
        {
            // If the id is unchanged nothing is applied and false is returned, so user edits to
            // preset-controlled values survive a repeated Load.
            if( hardwareId == _loadedHardwareId )
            {
                return false;
            }

            _loadedHardwareId = hardwareId;

            // Select the hardware defaults
            var parameters = ( hardwareId == "DK6" ) ? _defaultParameters[ ParameterGroup.DK6 ] : _defaultParameters[ ParameterGroup.DK2 ];

            // Load actuator hardware parameters
            var actuatorParameters = _motionParameters[ ParameterGroup.Actuators ];
            foreach( KeyValuePair<string, Parameter> actuatorHW in actuatorParameters )
            {
                if( parameters.ContainsKey( actuatorHW.Key ) )
                {
                    actuatorParameters[ actuatorHW.Key ].Minimum = parameters[ actuatorHW.Key ].Minimum;
                    actuatorParameters[ actuatorHW.Key ].Maximum = parameters[ actuatorHW.Key ].Maximum;
                    // The user's value is replaced by the preset value without clamping; the
                    // limits come from the same preset entry.
                    actuatorParameters[ actuatorHW.Key ].Value = parameters[ actuatorHW.Key ].Value;
                }
            }

            // Load platform hardware parameters
            var platformParameters = _motionParameters[ ParameterGroup.Platform ];
            foreach( KeyValuePair<string, Parameter> actuatorHW in platformParameters )
            {
                if( parameters.ContainsKey( actuatorHW.Key ) )
                {
                    platformParameters[ actuatorHW.Key ].Minimum = parameters[ actuatorHW.Key ].Minimum;
                    platformParameters[ actuatorHW.Key ].Maximum = parameters[ actuatorHW.Key ].Maximum;
                    platformParameters[ actuatorHW.Key ].Value = parameters[ actuatorHW.Key ].Value;
                }
            }

            // Load algorithms hardware parameters
            var algorithmsParameters = _motionParameters[ ParameterGroup.Algorithms ];
            foreach( var actuatorHW in algorithmsParameters )
            {
                if( parameters.ContainsKey( actuatorHW.Key ) )
                {
                    algorithmsParameters[ actuatorHW.Key ].Minimum = parameters[ actuatorHW.Key ].Minimum;
                    algorithmsParameters[ actuatorHW.Key ].Maximum = parameters[ actuatorHW.Key ].Maximum;
                    algorithmsParameters[ actuatorHW.Key ].Value = parameters[ actuatorHW.Key ].Value;
                }
            }

            // Links run after the presets, so linked limits override preset limits on their
            // targets.
            UpdateAllDependencies();

            return true;
        }
    }
}

using System.Collections.Generic;

namespace SolvoFen {
    /// <summary>
    /// Represents an individual stored procedue paramater consisting of a <seealso cref="Field"/> name and a <seealso cref="Value"/>
    /// </summary>
    public class Parameter {
        /// <summary>
        /// Get or sets the parameter name, A.K.A. Field name
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// Gets or sets the parameter value
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Represents an stored procedure parameter collection
    /// </summary>
    public class ParameterCollection {
        private List<Parameter> _parameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterCollection" /> class.
        /// </summary>
        /// <param name="parameters">The <see cref="List"/> of <see cref="Parameter"/></param>
        public ParameterCollection(List<Parameter> parameters) {
            _parameters = parameters;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterCollection" /> class.
        /// </summary>
        public ParameterCollection() {
            _parameters = new List<Parameter>();
        }

        /// <summary>
        /// Gets the collection list of parameters
        /// </summary>
        public List<Parameter> List {
            get {
                return _parameters;
            }
        }

        /// <summary>
        /// Scans the Parameter list and returns the value associated with the matching param name
        /// </summary>
        /// <param name="paramName">parameter name or field name</param>
        /// <returns>The parameter value, converted to an int</returns>
        public int GetParamValueL(string paramName) {
            int retVal = 0;
            Parameter p = _parameters.Find(delegate (Parameter x) { return x.Field.ToLower() == paramName.ToLower(); });
            if (p != null) {
                retVal = MqCenUtils.IfNullL(p.Value);
            }

            return retVal;
        }

        /// <summary>
        /// Scans the Parameter list and returns the value associated with the matching param name
        /// </summary>
        /// <param name="paramName">parameter name or field name</param>
        /// <returns>The parameter value</returns>
        public string GetParamValue(string paramName) {
            string retVal = "";
            Parameter p = _parameters.Find(delegate (Parameter x) { return x.Field.ToLower() == paramName.ToLower(); });
            if (p != null) {
                retVal = p.Value;
            }

            return retVal;
        }
    }
}

/*
 * Reads an environment variable by name, trying process, then user, then machine scope, and turns
 * its text into a typed value through a caller-supplied Convert delegate.
 * GetEnvironemntVariableOrDefault falls back to a given default when the variable is missing,
 * blank or fails to convert. TryGetEnvironemntVariable reports the same cases through its return
 * value instead. Each outcome is logged through RprLog. The string overload passes a converter
 * that accepts any text unchanged.
 */
using System;


namespace LANLETRA.ProRender.Common
{
    internal static class EnvironmentExtensions
    {
        /// <summary>
        /// Attempts to read environment variable of a specific name, and if reading fails configuration constant is returned.
        /// </summary>
        public static string? GetEnvironemntVariableOrDefault(string variable, string? defaultValue)
            => GetEnvironemntVariableOrDefault(variable, (string val, out string? res) => { res = val; return true; }, defaultValue);

        /// <summary>
        /// Attempts to read environment variable of a specific name and parse it with a specific function. If reading or parsing fails configuration constant is returned.
        /// </summary>
        public static T GetEnvironemntVariableOrDefault<T>(string variable, Convert<T> convert, T defaultValue)
        {
            var environemntVariable = (string?)null;
            try
            {
                // The first scope with a non-null value wins, so a process variable hides a user
                // or machine one of the same name.
                environemntVariable = 
                    Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.Process) ??
                    Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.User) ??
                    Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.Machine);
                    
            }
            catch (Exception ex)
            {
                // A read error is logged and swallowed; the variable stays null and the default
                // path below is taken.
                RprLog.Warn(string.Format("ex during {0} reading {1}", variable, ex));
            }

            // Whitespace-only text such as "  " counts as undefined, and the converter is never
            // called for it.
            if (string.IsNullOrWhiteSpace(environemntVariable))
            {
                RprLog.Info(string.Format("{0} is empty string or not defined so we'll use defaultValue = {1}", variable, defaultValue));
                return defaultValue;
            }

            // When the converter returns false, for example an int parser given "abc", its output
            // is ignored and the default is returned.
            if (convert(environemntVariable, out T output))
            {
                RprLog.Logger.Info($"Environment variable {variable} = {environemntVariable}");
                return output;
            }
            else
            {
                RprLog.Logger.Info(string.Format("Parsing of environment variable {0} = {1}"
                    + " failed so we'll use defaultValue = {2}", variable, environemntVariable, defaultValue));
                return defaultValue;
            }
        }

        public static bool TryGetEnvironemntVariable<T>(string variable, Convert<T> convert, out T? result)
        {
            var environemntVariable = (string?)null;
            try
            {
                environemntVariable = 
                    Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.Process) ??
                    Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.User) ??
                    Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.Machine);
            }
            catch (Exception ex)
            {
                RprLog.Warn(string.Format("ex during {0} reading {1}", variable, ex));
            }

            // On the blank or missing path result stays default; on a failed conversion it keeps
            // whatever the converter wrote.
            result = default;
            
            if (string.IsNullOrWhiteSpace(environemntVariable))
            {
                RprLog.Info(variable + " is empty string or not defined");
                return false;
            }

            if (convert(environemntVariable, out result))
            {
                RprLog.Logger.Info($"Environment variable {variable} = {environemntVariable}");
                return true;
            }
            else
            {
                RprLog.Logger.Info($"Parsing of environment variable {variable} = {environemntVariable} failed");
                return false;
            }
        }

        /// <summary>
        /// The shape matches TryParse-style methods, so those can be passed directly when the
        /// signatures line up.
        /// </summary>
        internal delegate bool Convert<T>(string input, out T? output);
    }
}

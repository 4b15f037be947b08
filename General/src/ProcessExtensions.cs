/*
 * Lists a process's direct children by asking WMI for processes whose parent id matches, then
 * opening each one by id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace General
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// The running processes whose parent is this one.
        /// </summary>
        public static List<Process> GetChildProcesses(this Process process)
        {
            var children = new List<Process>();
            int id;
            try
            {
                // Id throws InvalidOperationException when no process is associated with the
                // object.
                id = process.Id;
            }
            catch (InvalidOperationException)
            {
                return children; // never started: no children
            }
            using (var searcher = new ManagementObjectSearcher("SELECT ProcessId FROM Win32_Process WHERE ParentProcessId=" + id))
            {
                // Only direct children are found; grandchildren need another call on each child.
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        // Each returned Process is a new object that the caller should dispose.
                        children.Add(Process.GetProcessById(Convert.ToInt32(obj["ProcessId"])));
                    }
                    catch (ArgumentException)
                    {
                        // the child has exited meanwhile
                    }
                }
            }
            return children;
        }
    }
}

/*
 * Wraps file copy and move so that an IOException comes out as InvalidOperationException, with a
 * Portuguese prefix and the original message. Other exceptions, such as access or argument errors,
 * pass through unchanged.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.IO;
using System.Xml.Schema;
using System.Windows;

namespace zalbenix
{
    public class FileUtils
    {
        public static void Copy(string Source, string Destination)
        {
            try
            {
                // File.Copy without the overwrite flag raises IOException when Destination exists,
                // and the catch below turns it into InvalidOperationException.
                System.IO.File.Copy(Source,Destination);
                 
            }

            catch (System.IO.IOException error)
            {
                throw new InvalidOperationException("Erro ao copiar arquivo: " + error.Message);
            }
        }

    public static void Move(string Source,string Destination)
        {
            try
            {
                System.IO.File.Move(Source, Destination);

            }

            catch (System.IO.IOException error)
            {
                throw new InvalidOperationException("Erro ao mover arquivo: " + error.Message);
            }
        }

    }
    
}

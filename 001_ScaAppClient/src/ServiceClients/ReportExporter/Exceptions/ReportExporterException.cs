/*
 * Exception type that the report exporter logs with its own message and the exception object,
 * unlike other failures.
 */
using System;

namespace ScaAppClient.ServiceClients.ReportExporter.Exceptions;

public class ReportExporterException: Exception
{
    public ReportExporterException(string message):base(message)
    {
        
    }
}

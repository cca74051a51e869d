using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using RestSharp;

namespace Fly
{
    class ElectronicInvoiceSA
    {
        // ZATCA API endpoints (pointing to the sandbox environment for compliance checks)

        private const string SandboxBaseUrl = "https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation";
        private const string ProductionBaseUrl = "https://gw-fatoora.zatca.gov.sa/e-invoicing/core";
        public void RequestTestCSID(string csrFilePath)
        {
            var client = new RestClient(SandboxBaseUrl);
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            try
            {
                // Read the CSR content from the file (CSR should be PEM encoded)
                string csrContent = File.ReadAllText(csrFilePath)
                    .Replace("\r", "")
                    .Replace("\n", "")
                    .Trim();

                var requestBody = new { csr = csrContent };

                var request = new RestRequest("/compliance", Method.POST);
                request.AddHeader("Content-Type", "application/json");

                // Hardcoded OTP for demonstration. In production, OTP is generated from the ZATCA portal.
                request.AddHeader("OTP", "11111");

                // Specify the API version header
                request.AddHeader("Accept-Version", "V2");

                request.AddJsonBody(requestBody);

                var response = client.Execute(request);
                Console.WriteLine($"Response Status: {response.StatusCode}");
                Console.WriteLine($"Response Body: {response.Content}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
            }
        }
    }
}

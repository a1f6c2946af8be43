/*
 * Holds SMTP settings in static fields that SetupEmail fills from the first <Email> configuration
 * node and SendMail then uses to send an HTML message, so SetupEmail must run first; until it
 * does, fromEmail stays empty and SendMail sends nothing. Send failures are not thrown to the
 * caller but passed to the error logger.
 */
using System;
using System.Collections;
using CryptoXML;
using System.Xml;
using System.IO.Pipes;
using System.DirectoryServices.Protocols;
using System.DirectoryServices;
using System.Text;
using System.Net;
using System.Security;
using System.Net.NetworkInformation;

namespace ADChangeNotifierService
{
	public class Email
	{
		static short numberOfFields = 4;
		static string smtpserver = "";
		static string fromEmail = "";
		static string toEmail = "";
		public static string subject = "";
		public static bool IsAuthEnabled = false;
		public static string Username = "";
		public static string Password = "";
		static string EmailNotification = "";
		public static string PortNumber = "";
		public static bool enablessl = false;
		public static void SendMail(string msgString)
		{
			System.Net.Mail.MailMessage msg = null;
			System.Net.Mail.SmtpClient client = null;
			try
			{
			// An unconfigured sender skips sending silently rather than failing.
			if(!string.IsNullOrEmpty(fromEmail))
			{
				msg = new System.Net.Mail.MailMessage();
				msg.From = new System.Net.Mail.MailAddress(fromEmail);
				msg.To.Add(toEmail);
				msg.Subject = subject;
				msg.Body = msgString;
				msg.IsBodyHtml = true;
				msg.SubjectEncoding = System.Text.Encoding.UTF8;
				
				//If Port is provided, assign it otherwise use the default value
				client = new System.Net.Mail.SmtpClient(smtpserver);	
				if (!string.IsNullOrEmpty(PortNumber))
				{
					// A non-numeric port makes Convert.ToInt32 throw, which the catch below logs.
					client.Port = Convert.ToInt32(PortNumber);
				}
				client.EnableSsl = enablessl;	
				// Explicit credentials are set only when authentication is enabled and both
				// username and password are non-empty; otherwise the client keeps its defaults.
				if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) && IsAuthEnabled)
				{
					client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
					client.UseDefaultCredentials = true;
					client.Credentials = new NetworkCredential(Username, Password);
				}	
				client.Send(msg);				 
			}
			}
			catch (Exception exp)
			{                
				// The message plus the full inner exception text are published; the exception is
				// not rethrown, so callers cannot tell that sending failed.
				string exceptionString = exp.Message + "\n";
				if (exp.InnerException != null) {exceptionString += exp.InnerException.ToString();}
				SoldeVik.Logger.LogError.Publish(exceptionString);
			}
			finally
			{
				if(msg != null)
					msg.Dispose();
				// Disposing the client ends its SMTP session and closes the connection.
				if(client != null)
					client.Dispose();
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
			}
		}
		
		public static void SetupEmail(XmlNodeList emailNodes)
		{
			XmlNode emailNode = emailNodes[0];
			// An empty node list gives a null first node, which is reported as a configuration
			// error.
			if(emailNode==null || !emailNode.HasChildNodes)
				 throw new InvalidConfiguration("<Email> must specify<SmtpServer>,<From><To><Subject>");
			// Each required field subtracts a distinct weight (SmtpServer 1, From 2, To 3), so
			// with each present once the count ends at 10 - 6 = 4; without To it ends at 7 and the
			// check below throws.
			int fieldsInEmail = numberOfFields*(numberOfFields+1)/2;
			IEnumerator emailFields = emailNode.GetEnumerator();
			{					
				while (emailFields.MoveNext())					
				{
					XmlNode emailField = ((XmlNode)emailFields.Current);						
					if (emailField.Name == "SmtpServer")
					{
						smtpserver = emailField.InnerText;						
						fieldsInEmail -= 1;
					}
					if (emailField.Name == "From")
					{						
						fromEmail = emailField.InnerText;
						fieldsInEmail -=2;
					}
					if (emailField.Name == "To")
					{						
						toEmail = emailField.InnerText;
						fieldsInEmail -=3;
					}
                    if (emailField.Name == "Authentication")
                    {
                        // The Authentication element needs Enabled, Username and Password
                        // attributes; Enabled must parse as a boolean.
                        IsAuthEnabled = Convert.ToBoolean(emailField.Attributes["Enabled"].Value);
                        Username = emailField.Attributes["Username"].Value;
                        Password = emailField.Attributes["Password"].Value;
                    }
                    if (emailField.Name == "Notification")
                    {
                        EmailNotification = emailField.InnerText;                        
                    }
					if (emailField.Name == "PortNumber")
					{
						PortNumber = emailField.InnerText;                        
					}                    
					if(emailField.Name == "SecureConnection")
					{
					    enablessl= Convert.ToBoolean(emailField.Attributes["Checked"].Value);
					}
				}
				if(fieldsInEmail != 4)
					throw new InvalidConfiguration("<Email> must specify<SmtpServer>,<From><To>");			
			}
		}			
	}
}

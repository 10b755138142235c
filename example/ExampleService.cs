/*
 * Example service: each method marked OperationContract becomes an operation that takes its
 * arguments in order and returns a serialized result. Failures are thrown: JsdlException supplies
 * its own fault code, and the tests show SecurityException answering 403.
 */
using Jsdl.Exceptions;
using System;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.Threading;

namespace Example
{
	public class Appointment
	{
		public string Title { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public bool Remind { get; set; }
	}

	public class ExampleService
	{
		[OperationContract]
		public double Sum(double[] numbers)
		{
			return numbers.Sum();
		}

		[OperationContract]
		public Appointment Book(string title, DateTime start, int minutes, bool remind)
		{
			// Zero or negative minutes would make End fall at or before Start.
			if (minutes <= 0)
				throw new JsdlException("invalid_duration", "An appointment lasts at least one minute.");

			return new Appointment { Title = title, Start = start, End = start.AddMinutes(minutes), Remind = remind };
		}

		[OperationContract]
		public string WhoAmI()
		{
			return Thread.CurrentPrincipal.Identity.Name;
		}

		[OperationContract]
		public void Reset()
		{
			if (!Thread.CurrentPrincipal.IsInRole("admin"))
				throw new SecurityException("admin_only");
		}
	}
}

// Stand-in for the robot controller: its interpreters, their program states, instruction pointers
// and caller stacks, and runtime errors. The host sets what a real controller would report.
using System;
using BelneVel.KRCModel.Robot.Interpreter;

namespace BelneVel.KRCModel.Robot
{
	public interface IRobot
	{
		InterpreterCollection Interpreters { get; }
	}

	public class InterpreterCollection
	{
		readonly ProgramInterpreter[] interpreters =
			{ new ProgramInterpreter(InterpreterTypes.Submit), new ProgramInterpreter(InterpreterTypes.Robot) };

		public IInterpreter this[int index] { get { return interpreters[index]; } }

		/// <summary>Raised with the interpreter that met the error as sender.</summary>
		public event ProIPChangedEventHandler RuntimeError;

		public void RaiseRuntimeError(int index, CallerStackItem[] callerStack)
		{
			if (RuntimeError != null)
				RuntimeError(interpreters[index], new ProIPChangedEventArgs(callerStack));
		}
	}

	public class RobotController : IRobot
	{
		readonly InterpreterCollection interpreters = new InterpreterCollection();
		public InterpreterCollection Interpreters { get { return interpreters; } }
	}
}

namespace BelneVel.KRCModel.Robot.Interpreter
{
	public enum ProStates { None, Reset, Interrupted, StandBy, BreakPoint, Aborted }
	public enum InterpreterTypes { Submit, Robot }

	public class LinePragma
	{
		public LinePragma(string fullName, int lineNumber) { FullName = fullName; LineNumber = lineNumber; }
		public readonly string FullName;
		public readonly int LineNumber;
	}

	public class CallerStackItem
	{
		public CallerStackItem(string fullName, int lineNumber, bool interrupt)
		{
			LinePragma = new LinePragma(fullName, lineNumber);
			Interrupt = interrupt;
		}
		public readonly LinePragma LinePragma;
		public readonly bool Interrupt;
	}

	public class ProgramStateChangedEventArgs : EventArgs
	{
		public ProgramStateChangedEventArgs(ProStates newProState) { NewProState = newProState; }
		public readonly ProStates NewProState;
	}
	public delegate void ProgramStateChangedEventHandler(object sender, ProgramStateChangedEventArgs ea);

	public class ProIPChangedEventArgs : EventArgs
	{
		public ProIPChangedEventArgs(CallerStackItem[] callerStack) { CallerStack = callerStack; }
		public readonly CallerStackItem[] CallerStack;
	}
	public delegate void ProIPChangedEventHandler(object sender, ProIPChangedEventArgs ea);

	public interface IInterpreter
	{
		InterpreterTypes Type { get; }
		CallerStackItem[] CallerStack { get; }
		event ProgramStateChangedEventHandler ProgramStateChanged;
		event ProIPChangedEventHandler ProIPChanged;
	}

	public class ProgramInterpreter : IInterpreter
	{
		readonly InterpreterTypes type;
		CallerStackItem[] callerStack = new CallerStackItem[0];

		public ProgramInterpreter(InterpreterTypes type) { this.type = type; }

		public InterpreterTypes Type { get { return type; } }
		public CallerStackItem[] CallerStack { get { return callerStack; } }
		public event ProgramStateChangedEventHandler ProgramStateChanged;
		public event ProIPChangedEventHandler ProIPChanged;

		public void SetProgramState(ProStates state)
		{
			if (ProgramStateChanged != null)
				ProgramStateChanged(this, new ProgramStateChangedEventArgs(state));
		}

		public void MoveInstructionPointer(CallerStackItem[] callerStack)
		{
			this.callerStack = callerStack;
			if (ProIPChanged != null)
				ProIPChanged(this, new ProIPChangedEventArgs(callerStack));
		}
	}
}

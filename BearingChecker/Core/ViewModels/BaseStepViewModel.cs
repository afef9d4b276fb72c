/*
 * Drives a zero-based step counter for a multi-step screen. The previous and next commands move
 * CurrentStep within 0 to NumberOfStep - 1. Pressed past either end, they close the view model if
 * the matching EnableExitOn flag allows it. Subclasses supply the step count and may override
 * NextPressed.
 */
using MvvmCross.Core.ViewModels;

namespace BearingChecker.Core.ViewModels
{
	public class BaseStepViewModel : MvxViewModel
	{
		public BaseStepViewModel ()
		{
		}


		private int _currentStep;
		public int CurrentStep
		{
			get { return _currentStep; }
			set { 
				SetProperty(ref _currentStep, value);
				// Step is computed from CurrentStep, so its change is raised here. For example,
				// CurrentStep 2 with 8 steps shows "3 / 8".
				RaisePropertyChanged(() => Step);
			}
		}

		public string Step
		{
			get { return (CurrentStep+1).ToString () + " / " + NumberOfStep.ToString (); }
		}

		public virtual int NumberOfStep
		{
			get
			{
				return 0;
			}
		}


		public IMvxCommand PreviousActionCommand
		{
			get
			{
				return new MvxCommand(PreviousPressed);
			}
		}

		public IMvxCommand NextActionCommand
		{
			get
			{
				return new MvxCommand(NextPressed);
			}
		}

		public override void Start()
		{
			base.Start();

			CurrentStep = 0;
		}

		public virtual bool EnableExitOnPrevious{ get { return true; } }
		public virtual bool EnableExitOnNext{ get { return true; } }

		private void CloseVM(){
			this.Close (this);
		}

		private void PreviousPressed()
		{
			if (CurrentStep > 0) {
				CurrentStep --;
				return;
			}
			if(EnableExitOnPrevious)
				CloseVM ();
		}

		protected virtual void NextPressed()
		{
			// With the base count of 0 this test fails at once, so Next closes straight away.
			if (CurrentStep < NumberOfStep -1) {
				CurrentStep ++;
				return;
			}
			if(EnableExitOnNext)
				CloseVM ();
		}
	}
}

/*
 * Base for objects with hit points: damage lowers a reactive HP value, and when HP reaches zero or
 * below the dead command executes. When that command's CanExecute later turns true, Dead runs,
 * which by default destroys the object. Initialize must be called to set HP from baseHp and to
 * wire these subscriptions.
 */
using UnityEngine;
using UniRx;

public abstract class HitPointObject : Selririx.Framework.CustomMonoBehaviour
{
	[SerializeField]
	protected int baseHp;

	protected IntReactiveProperty hp = new IntReactiveProperty();
	public IReadOnlyReactiveProperty<int> HP { get { return hp; } }

	protected ReactiveProperty<bool> isDead;
	

	protected AsyncReactiveCommand deadCommand = new AsyncReactiveCommand();
	public IAsyncReactiveCommand<Unit> DeadCommand { get { return deadCommand; } }
	public IReadOnlyReactiveProperty<bool> IsDead
	{
		get
		{
			// Created on first access and seeded with the current HP, so it reads true when HP is
			// already 0 or below.
			return isDead ?? (isDead = hp.Select(x => x <= 0).ToReactiveProperty(hp.Value <= 0));
		}
	}

	protected long lastAttackerUserId;
	public long LastAttackerUserId {
		get {
			return lastAttackerUserId;
		}
	}

	public void Initialize()
	{
		hp.Value = baseHp;

		IsDead.Subscribe(dead => {
			if(dead)
			{
				deadCommand.Execute(Unit.Default);
			}
		});


		// SkipLatestValueOnSubscribe ignores the value present at subscription, so only later
		// changes of CanExecute to true call Dead.
		DeadCommand.CanExecute.SkipLatestValueOnSubscribe().Subscribe(canDead => {

			if (canDead)
			{
				Dead();
			}
		}).AddTo(gameObject);
	}

	public void ApplyDamage(int amount)
	{
		hp.Value -= amount;
	}

	/// <summary>
	/// The attacker is recorded before HP changes, so the death handlers triggered by that change
	/// can read it.
	/// </summary>
	public void ApplyDamage(int amount, long userId)
	{
		lastAttackerUserId = userId;
		hp.Value -= amount;
	}

	protected virtual void Dead()
	{
		Destroy(gameObject);
	}
}

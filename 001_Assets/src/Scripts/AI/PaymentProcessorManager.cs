/*
 * Singleton that ticks every registered PaymentProcessor each frame and makes them pay. On a week
 * change it pays the processors that pay weekly, and on a month change the others.
 */
using UnityEngine;
using System.Collections.Generic;

public class PaymentProcessorManager : MonoBehaviour {

	static PaymentProcessorManager __instance;

    List<PaymentProcessor> processors = new List<PaymentProcessor>();

	public static PaymentProcessorManager Instance {
		get {
			// Created on first access as a new GameObject, so no scene setup is needed.
			if (__instance == null) {
				GameObject instanceObject = new GameObject("PaymentProcessorManager");
				__instance = instanceObject.AddComponent<PaymentProcessorManager>();
			}
			return __instance;
		}
	}

    void OnEnable() {
		EventManager.Instance.OnWeekChanged  += OnWeekChanged;
		EventManager.Instance.OnMonthChanged += OnMonthChanged;
    }

	void OnDisable() {
		EventManager.Instance.OnWeekChanged  -= OnWeekChanged;
		EventManager.Instance.OnMonthChanged -= OnMonthChanged;
	}

	void OnWeekChanged(int newWeek) {
		foreach (var processor in processors) {
			if (processor.shouldPayWeekly()) {
				processor.pay();
			}
		}
	}

	void OnMonthChanged(int newMonth) {
		foreach (var processor in processors) {
			if (!processor.shouldPayWeekly()) {
				processor.pay();
			}
		}
	}

    public void register(PaymentProcessor processor) {
        processors.Add(processor);
    }

    public void unregister(PaymentProcessor processor) {
        processors.Remove(processor);
    }

    void Update() {
        foreach (var processor in processors) {
            processor.tick();
        }
    }

}

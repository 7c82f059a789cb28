/*
 * Serializable record pairing a localized question and answer with visual and audio names.
 */
using System;
using UnityEngine;

[Serializable]
public class RecordQuestion
{
	public StringLocalized question;

	public StringLocalized answer;

	public string answerVisual;

	public string askAudio;

	public string answerAudio;
}

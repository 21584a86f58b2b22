/*
 * Holds the title, content, up to three button labels and an int callback for a confirm popup. The
 * constructor sets only title and content, so the labels stay empty and the callback stays null
 * until their setters are called.
 */
using System;
using UnityEngine;

public class ConfirmConfig {

	public string title = "";
	public string content = "";
	public Action<int> callback;
	public string btn1Txt = "";
	public string btn2Txt = "";
	public string btn3Txt = "";

	public ConfirmConfig(string title,string content){
		this.title = title;
		this.content = content;
	}

	public void SetTitle(string title){
		this.title = title;
	}

	public void SetContent(string content){
		this.content = content;
	}

	public void SetCallback(Action<int> callback){
		this.callback = callback;
	}

	public void SetButton1Text(string txt){
		btn1Txt = txt;
	}

	public void SetButton2Text(string txt){
		btn2Txt = txt;
	}

	public void SetButton3Text(string txt){
		btn3Txt = txt;
	}
}

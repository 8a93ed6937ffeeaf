/*
 * Builds and updates a scrolling top-clans list from Clan objects, and keeps row content for only
 * the first cachedRowNum rows in the cacheRows pool. On the first call it creates one container
 * per clan and gives content only to the pooled range. On later calls it diffs numRow against
 * prevNumRow, appends or destroys trailing containers, and moves the pooled children back onto
 * rows 0 onward. grid.Reset runs last, once the row set is final.
 */
using UnityEngine;
using System.Collections.Generic;
using BattleData;
using System;

public class DraggableCameraTopClanExtend : DraggableCameraExtend
{
	public override void Init (int numRow, List<Clan> rowDatas,GameObject parent)
	{	
		this.parent=parent;
		bool isNewRowMoreThanCurrentRow = false;
		bool isOldRowMoreThanCurrentRow = false;
		draggableCamera.isNewDrag = true;
		int newRowNum = 0;
		currentNumRow = numRow;

		// After the first build the array is non-empty, so isNew is cleared and the change is
		// measured: 15 rows after 10 gives newRowNum 5.
		if(listRowScripts != null && listRowScripts.Length>0)
		{
			isNew = false;
			newRowNum = numRow - prevNumRow;
			if(newRowNum>0)
				isNewRowMoreThanCurrentRow = true;
			if(newRowNum<0)
				isOldRowMoreThanCurrentRow = true;
			
		}
		
		if(isNew)
		{	
			// Each new row reads rowDatas[i], so rowDatas must hold at least numRow clans.
			listRowScripts = new DragRowExtend[numRow];

			cacheRows.Clear();
			
			for(int i = 0, imax = listRowScripts.Length;i<imax;i++)
			{
				row = NGUITools.AddChild(grid.gameObject,parentRowPrefab);
				rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowExtend>();
				listRowScripts[i] = rowScript;
				
				rowScript.Init(this,rowDatas[i]);
				
				row.name = Utils.GetSortCharacters3(i);
				row.transform.localScale = Vector3.one;
				row.transform.parent = grid.transform;

				// boundBottom follows the last row that received content, e.g. 6 rows with
				// cachedRowNum 8 gives 5.
				if(i < cachedRowNum)
				{
					child = NGUITools.AddChild(row,rowPrefab);
					child.name = "child";
					child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
					
					rowScript.AddChild(child);
					rowScript.UpdateRowData(i,this.parent);
					cacheRows.Add(new RowChildData(i,child));

					boundBottom = i;
					
				}
			

				if(i == imax -1)
					draggableCamera.widgetsToCalculate[1] = row.transform.Find("VisibleCheck").GetComponent<UIWidget>();


			}
		}
		else
		{
			if(isNewRowMoreThanCurrentRow)
			{
				Array.Resize(ref listRowScripts,numRow);
				
				
				
				// Appended containers start without content, and the loop below attaches content
				// to any that fall inside the cache range.
				for(int i =0; i<newRowNum; i++)
				{
					row = NGUITools.AddChild(grid.gameObject,parentRowPrefab);
					rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowExtend>();
					listRowScripts[prevNumRow + i] = rowScript;

					rowScript.Init(this,rowDatas[prevNumRow + i]);
					
					row.name = Utils.GetSortCharacters3(prevNumRow + i);
					row.transform.localScale = Vector3.one;
					row.transform.parent = grid.transform;
				}
				
				
				
				
			}
			for(int i=0; i<rowDatas.Count; i++)
			{
				listRowScripts[i].Init(this,rowDatas[i]);
				if(i < cachedRowNum)
				{
					boundBottom = i;
					
					//when boundBottom > cacheRow, need to add new cache row
					if(i > cacheRows.Count-1)
					{
						if(i < cachedRowNum)
						{
							child = NGUITools.AddChild(listRowScripts[i].transform.parent.gameObject,rowPrefab);
							child.name = "child";
							child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
							
							listRowScripts[i].AddChild(child);
							listRowScripts[i].UpdateRowData(i,parent);
							cacheRows.Add(new RowChildData(i,child));

						}
					}
					else
					{
						//update current cache row
						cacheRows[i].UpdateRowIndex(i);
						// Reattaches the existing pooled child for this index instead of
						// instantiating another.
						listRowScripts[i].AddChild(cacheRows[i].childPrefab);
						listRowScripts[i].UpdateRowData(i,parent);
					}
				}
				else
				{
					listRowScripts[i].RemoveChild();
				}
			}
			if(isOldRowMoreThanCurrentRow)
			{
				for(int i=1; i<=(-newRowNum); i++)
				{
					
					// cacheRows is trimmed from its end while it holds more entries than numRow.
					// Shrinking from 10 rows with 8 cached to 5 rows removes three entries, which
					// leaves 5.
					if(cacheRows.Count > numRow)
						cacheRows.RemoveAt(cacheRows.Count-1);
					listRowScripts[listRowScripts.Length-i].RemoveChild();
					UnityEngine.Object.Destroy(listRowScripts[listRowScripts.Length - i].transform.parent.gameObject);
					listRowScripts[listRowScripts.Length-i] = null;
				}
				Array.Resize(ref listRowScripts,numRow);
			}		
			
		}
		boundTop = 0;

		if(listRowScripts.Length > 0)
			draggableCamera.widgetsToCalculate[1] = listRowScripts[listRowScripts.Length-1].GetComponent<UIWidget>();

		// The data count becomes the baseline for the next call's difference.
		prevNumRow = rowDatas.Count;
		
		grid.Reset();
	}
}
